namespace Flux
{
    /// <summary>The part's Layout view: the part nested on a sheet of its own</summary>
    public partial class Part
    {
        /// <summary>The layout of the part's cutting technology on a sheet (null until the view is first shown)</summary>
        [Rep("Layout")]
        public Layout Layout { get; set; }
    }
}
