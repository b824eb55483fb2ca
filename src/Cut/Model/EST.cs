namespace Flux
{
    /// <summary>The parts of a cutting time estimate (FlatTech.EstimateTimes)</summary>
    public enum EST
    {
        /// <summary>Rapid moves between the cuts</summary>
        Traverse,
        /// <summary>Piercing the sheet at the start of each path</summary>
        Piercing,
        /// <summary>Cutting along the paths</summary>
        Cutting,
        /// <summary>Everything together</summary>
        AllElements,
    }
}
