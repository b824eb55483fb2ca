namespace Flux
{
    /// <summary>The part's Layout view: the part nested on a sheet of its own</summary>
    public partial class Part
    {
        /// <summary>The layout of the part's cutting technology on a sheet (null until the view is first shown, and while
        /// its placements of this part are of another cutting or drawing than the current ones)</summary>
        [Rep("Layout")]
        public Layout Layout
        {
            get => mLayout?.Children.SelectMany(a => a.Singles).Where(a => a.OriginalTech.Dwg?.Owner == this)
                          .All(a => a.OriginalTech == CutTech && a.OriginalTech.Dwg == Dwg) == false ? null : mLayout;
            set => mLayout = value;
        }
        Layout mLayout;
    }
}
