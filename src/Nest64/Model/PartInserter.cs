namespace Flux
{
    /// <summary>Inserts job parts by hand into a layout: where the nester would put one more copy, or nothing when it
    /// does not fit</summary>
    public class PartInserter
    {
        /// <summary>A place found for a part: the angle and the point(s) it goes to</summary>
        public record Suggestion(NestPart Part, InsertPlace Insert);
        public record InsertPlace(double Angle, IReadOnlyList<Point2> Pts);

        public PartInserter(Layout lay, NestJob job)
        {
            mLay = lay;
            mJob = job;
        }

        /// <summary>Where one more copy of the part would go, null if it fits nowhere (or if the job wants exactly
        /// the quantities and the part has its maximum)</summary>
        public Suggestion SuggestInsert(NestPart np)
        {
            if (np.Part?.CutTech == null || mJob?.XactDemand == true && np.Quantity.Nested >= np.Quantity.Max)
                return null;
            var p = new Nester(mLay, mJob?.StartCorner ?? ECorner.BL, mJob?.NestInHoles == true).Find(np.Part.CutTech, np.Angles, np.Grain, Gap(np));
            return p == null ? null : new Suggestion(np, new InsertPlace(p.Angle, [p.Pt]));
        }

        /// <summary>Places one more copy where SuggestInsert says; false if it fits nowhere</summary>
        public bool Insert(NestPart np)
        {
            var s = SuggestInsert(np);
            if (s == null)
                return false;
            mLay.Children.Add(new FlatArranger.Placement(np.Part.CutTech, s.Insert.Pts[0], s.Insert.Angle, false) { Grain = np.Grain });
            if (mLay.Pattern == null) np.Quantity.Nested++;                    // a job's pattern counts its placements itself
            mLay.Modified = true;
            return true;
        }

        /// <summary>Where a part that fits nowhere is shown: just right of the sheet</summary>
        public Point2 DefaultInsertPt(NestPart np)
        {
            var b = np.Part?.Dwg?.Bound ?? Bound2.Empty;
            return b.IsEmpty ? new Point2(mLay.SheetSize.X + 10, 0) : new Point2(mLay.SheetSize.X + 10 - b.XMin, -b.YMin);
        }

        static double Gap(NestPart np) => np.PartGap > 0 ? np.PartGap : -1;

        readonly Layout mLay;
        readonly NestJob mJob;
    }
}
