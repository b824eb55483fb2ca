namespace Flux
{
    /// <summary>Slicing of a layout's sheet skeleton: straight lines across the sheet, each cut only where it runs
    /// between the parts.</summary>
    public static class SheetSliceAdapter
    {
        /// <summary>A straight line through Pt at Angle across the sheet, cut in segments: the pieces of the line outside
        /// the parts, stopping SliceJointGapPart short of a part; a piece reaching the sheet outline starts or ends
        /// on the sheet edge (no pierce there).</summary>
        public class SliceLine
        {
            public SliceLine(Layout layout, Point2 pt, double angle)
            {
                Layout = layout;
                mPt = pt;
                Angle = angle;
            }

            public Layout Layout { get; }

            /// <summary>The direction of the line (radians)</summary>
            public double Angle { get; }

            /// <summary>A point the line runs through</summary>
            public Point2 Pt
            {
                get => mPt;
                set { mPt = value; Remake(); }
            }
            Point2 mPt;

            /// <summary>The line is cut from End to Start</summary>
            public bool Reversed { get; private set; }

            /// <summary>The user took the line off (its cuts leave the layout's steps)</summary>
            public bool Supressed
            {
                get => mSupressed;
                set { mSupressed = value; Remake(); }
            }
            bool mSupressed;
            /// <summary>
            /// This is the index in Layout.Steps where the cuts stood when the line was suppressed,
            /// or -1. It lets un-suppressing put them back in the same place.
            /// </summary>
            int mSupressedAt = -1;

            /// <summary>Reverses the cutting direction of the segments</summary>
            public void FlipDirection()
            {
                Reversed = !Reversed;
                Remake();
            }

            /// <summary>The line changed: its cuts are made again, and stand in the layout's steps where the old ones stood
            /// (none while it is suppressed)</summary>
            void Remake()
            {
                var old = mCuts;
                mCuts = null;
                // A line whose cuts are not in the steps, and which is not returning from
                // suppression, is left out of the steps; only its cuts are rebuilt, lazily.
                int at = old == null ? -1 : Layout.Steps.FindIndex(a => old.Contains(a));
                if (at < 0 && !Supressed && mSupressedAt >= 0)
                    at = Math.Min(mSupressedAt, Layout.Steps.Count);
                if (at < 0)
                    return;
                mSupressedAt = Supressed ? at : -1;
                Layout.Steps.RemoveAll(a => old?.Contains(a) == true);
                Layout.Steps.InsertRange(at, Supressed ? [] : SegmentTooling);
                Layout.SequenceDirty();
                Layout.CodeDirty = true;
            }

            /// <summary>Where the line may be moved: the sheet</summary>
            public Bound2 SlicingBound => Layout.SheetOutline.Bound;

            Vector2 Dir => new(Math.Cos(Angle), Math.Sin(Angle));

            /// <summary>
            /// These are crossings with the unbounded line through Pt, ordered along Dir, so the
            /// first is Start and the last is End.
            /// </summary>
            List<Point2> SheetCrossings => Layout.SheetOutline.GetIntersections(Pt, Pt + Dir, true)
                .Select(a => a.Item1).OrderBy(a => (a - Pt).Dot(Dir)).ToList();

            /// <summary>Where the line enters and leaves the sheet (Nil if it misses it)</summary>
            public Point2 Start => SheetCrossings is { Count: >= 2 } c ? c[0] : Point2.Nil;
            public Point2 End => SheetCrossings is { Count: >= 2 } c ? c[^1] : Point2.Nil;

            /// <summary>The cuts of the segments, in cutting order</summary>
            public IReadOnlyList<SliceCut> SegmentTooling => mCuts ??= MakeCuts();
            List<SliceCut> mCuts;

            public IEnumerable<Pline> Segments => SegmentTooling.Select(a => a.Toolpaths[0]);
            public bool HasSegments => SegmentTooling.Count > 0;

            /// <summary>Are the segment cuts in the layout's steps and its NC code written since (sliced for good)?</summary>
            public bool IsFinalCut => !Layout.CodeDirty && mCuts != null && mCuts.Any(Layout.Steps.Contains);

            List<SliceCut> MakeCuts()
            {
                var res = new List<SliceCut>();
                Point2 a = Start, b = End;
                // No cuts when the line misses the sheet or only touches it at one point.
                if (a.IsNil || a.EQ(b, GeoTol.Eps))
                    return res;
                var dir = (b - a).Normalized();
                double len = a.DistTo(b), gap = new SkeletonSettings(Layout.Config).SliceJointGapPart;
                var outlines = Layout.PartOutlines.ToList();
                // Positions t along a-b where part outlines cross, plus both sheet ends. Each
                // interval between them is tested by its midpoint.
                var ts = outlines.SelectMany(o => o.GetIntersections(a, b, false)).Select(x => (x.Item1 - a).Dot(dir))
                                 .Where(t => t > GeoTol.Eps && t < len - GeoTol.Eps).Append(0).Append(len)
                                 .Distinct().OrderBy(t => t).ToList();
                for (int i = 0; i + 1 < ts.Count; i++)
                {   double t0 = ts[i], t1 = ts[i + 1];
                    var mid = a + dir * ((t0 + t1) / 2);
                    if (outlines.Any(o => o.Contains(mid) != EContainment.No))
                        continue;                                               // inside a part
                    bool sheet0 = t0 <= GeoTol.Eps, sheet1 = t1 >= len - GeoTol.Eps;
                    // Only ends next to a part are pulled back by the gap. An interval 100..400
                    // between two parts with gap 5 becomes 105..395, and one shorter than twice
                    // the gap is dropped.
                    if (!sheet0) t0 += gap;
                    if (!sheet1) t1 -= gap;
                    if (t1 - t0 <= GeoTol.Eps)
                        continue;
                    res.Add(new SliceCut(a + dir * t0, a + dir * t1, Layout.Config) {
                        StartsOnSheetEdge = sheet0, EndsOnSheetEdge = sheet1, Owner = this });
                }
                // A reversed line lists its cuts in reverse order and reverses each cut.
                if (Reversed)
                {   res.Reverse();
                    foreach (var c in res)
                        c.Reversed = true;
                }
                return res;
            }
        }
    }
}
