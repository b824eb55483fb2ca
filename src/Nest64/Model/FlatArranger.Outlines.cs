namespace Flux
{
    public partial class FlatArranger
    {
        /// <summary>The outlines of all placed parts, in sheet coordinates</summary>
        public IEnumerable<Pline> PartOutlines => PartPlacements.SelectMany(a => a.PartOutlines);
    }
}
