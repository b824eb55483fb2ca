namespace Flux
{
    /// <summary>The part's Layout view: the part nested on a sheet of its own</summary>
    public partial class Part
    {
        /// <summary>The layout of the part's cutting technology on a sheet (null until the view is first shown, and while
        /// the cutting it holds was made from another drawing than the current one)</summary>
        [Rep("Layout")]
        public Layout Layout
        {
            get => mLayout?.Children.SelectMany(a => a.Singles).All(a => a.OriginalTech.Dwg == Dwg) == false ? null : mLayout;
            set => mLayout = value;
        }
        Layout mLayout;
    }
}
