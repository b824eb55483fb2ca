namespace Flux
{
    /// <summary>A technology made of placed parts (a layout): it is tooled as a whole, not part by part</summary>
    public interface ICompositeFlatTech : IStepCollection
    {
        /// <summary>The placements of parts (not of other items)</summary>
        IEnumerable<FlatArranger.Placement> PartPlacements { get; }
    }
}
