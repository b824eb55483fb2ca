namespace Flux
{
    /// <summary>A straight cut through the sheet skeleton along a slice line, normally from sheet edge to sheet edge
    /// (an end on the sheet edge needs no pierce).</summary>
    public class SliceCut : LaserStep
    {
        public SliceCut(Point2 a, Point2 b, CutConfig config) : base(null, config)
        {
            A = a;
            B = b;
        }

        public Point2 A { get; private set; }
        public Point2 B { get; private set; }

        public bool StartsOnSheetEdge { get; set; } = true;
        public bool EndsOnSheetEdge { get; set; } = true;

        /// <summary>The slice line this cut is a segment of (null for a cut of its own)</summary>
        public SheetSliceAdapter.SliceLine Owner { get; set; }

        /// <summary>Cut from B to A</summary>
        public bool Reversed { get; set; }

        public override IReadOnlyList<Pline> Toolpaths => [Reversed ? Pline.MakeLine(B, A) : Pline.MakeLine(A, B)];

        /// <summary>The points where the head measures the sheet before cutting: SliceMeasureDist in from each end</summary>
        public List<Point2> MeasurePoints
        {
            get
            {   double d = new SkeletonSettings(this).SliceMeasureDist, len = A.DistTo(B);
                if (len <= 2 * d)
                    return [A + (B - A) * 0.5];
                var dir = (B - A).Normalized();
                return [A + dir * d, B - dir * d];
            }
        }

        public override bool Flip(bool doIt)
        {
            if (doIt)
                Reversed = !Reversed;
            return true;
        }

        public override CutStep Clone() => new SliceCut(A, B, Config) {
            Reversed = Reversed, StartsOnSheetEdge = StartsOnSheetEdge, EndsOnSheetEdge = EndsOnSheetEdge, Owner = Owner,
            SHDict = SHDict == null ? null : new(SHDict) };
    }
}
