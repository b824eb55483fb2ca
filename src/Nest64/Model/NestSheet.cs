namespace Flux
{
    /// <summary>A kind of sheet in a nest job: its size (or its contours, for a remnant), margin, grain, how many there
    /// are and in what order they are used (lower priority first)</summary>
    public class NestSheet
    {
        public Size2 Size { get; set; } = new(3000, 1500);
        public int Qty { get; set; } = 1;
        public int Priority { get; set; } = 1;
        public EGrain Grain { get; set; }
        public Margin2 Margin { get; set; }
        /// <summary>The outer contour of a remnant sheet (empty for a rectangle)</summary>
        public List<Pline> SheetContours { get; } = [];
        public bool HasContours => SheetContours.Count > 0;
        public bool IsRectangular => !HasContours;

        /// <summary>Takes the largest closed contour of the drawing as the sheet (moved to the origin); false if none</summary>
        public bool ImportSheetContours(Drawing2 dwg)
        {
            var outer = dwg.OuterPlinesStd.OrderByDescending(a => a.Area).FirstOrDefault();
            if (outer == null)
                return false;
            var b = outer.Bound;
            SheetContours.Clear();
            SheetContours.Add(outer.Xformed(Matrix2.Translation(-b.XMin, -b.YMin)));
            Size = new Size2(b.Width, b.Height);
            return true;
        }

        /// <summary>An empty layout of this sheet</summary>
        public Layout MakeLayout(CutConfig config)
        {
            var lay = new Layout(config) { SheetSize = Size, SheetMargin = Margin, SheetGrain = Grain };
            lay.SheetContours.AddRange(SheetContours.Select(a => a.Clone()));
            return lay;
        }
    }
}
