namespace Flux
{
    public partial class CLGroup
    {
        /// <summary>How many parts the group joins</summary>
        public int PartCount { get; set; }

        /// <summary>Is the group tooled with its own cuts (twin lines and island outlines), so its joints can be edited?</summary>
        public bool IsTIO => Steps.OfType<CLLaserCut>().Any();

        IEnumerable<CLLaserCut> Twinlines => Steps.OfType<CLLaserCut>().Where(a => a.Type == CLLaserCut.EType.CommonLine);
        IEnumerable<CLLaserCut> Islands => Steps.OfType<CLLaserCut>().Where(a => a.Type == CLLaserCut.EType.Island);

        /// <summary>The wire joints on the twin lines</summary>
        public IEnumerable<Point2> GetTwinlineMicrojointPoints()
            => Twinlines.SelectMany(c => c.Wirejoints.Select(j => c.Contour.GetPointAt(j)));

        /// <summary>The point of the twin lines nearest to pt (Nil if there are none)</summary>
        public Point2 GetClosestPointOnTwinlinePath(Point2 pt)
        {
            var pts = Twinlines.Select(c => c.Contour.GetClosestPoint(pt, out _)).ToList();
            return pts.Count == 0 ? Point2.Nil : pts.MinBy(a => a.DistToSq(pt));
        }

        /// <summary>Adds a wire joint on the twin line nearest to pt</summary>
        public void AddMicrojointAt(Point2 pt)
        {
            var cut = Twinlines.MinBy(c => c.Contour.DistTo(pt));
            if (cut == null)
                return;
            cut.Wirejoints.Add(cut.Contour.GetLie(pt));
            Touched(cut);
        }

        /// <summary>Removes the twin-line wire joint nearest to pt</summary>
        public void RemoveMicrojointAt(Point2 pt)
        {
            var best = Twinlines.SelectMany(c => c.Wirejoints.Select(j => (Cut: c, Lie: j, Dist: c.Contour.GetPointAt(j).DistTo(pt))))
                                .OrderBy(a => a.Dist).FirstOrDefault();
            if (best.Cut == null)
                return;
            best.Cut.Wirejoints.Remove(best.Lie);
            Touched(best.Cut);
        }

        /// <summary>The standard finishing: the joints of the island outlines spread by the wire joint spacing, the twin
        /// lines without joints</summary>
        public void ApplyStdFinishingRules()
        {
            ClearAllFinishings();
            foreach (var c in Islands)
                AddWirejoints(c);
            SequenceDirty();
        }

        /// <summary>One wire joint in the middle of each island outline that has none, so no island falls</summary>
        public void MicrojointAllIslands()
        {
            foreach (var c in Islands.Where(a => a.Wirejoints.Count == 0))
            {   IStepCollection.SpreadWirejoints(c, 1);
                Touched(c);
            }
        }

        /// <summary>Removes every wire joint of the group</summary>
        public void ClearAllFinishings()
        {
            foreach (var c in Steps.OfType<CLLaserCut>())
            {   c.Wirejoints.Clear();
                c.EndJoint = false;
                Touched(c);
            }
        }

        /// <summary>Keeps the parts together as one piece: a joint in the middle of each twin line that has none. With
        /// forceMakeContiguous the piece also stays in the sheet (island joints kept); without, the islands lose their
        /// joints and the piece falls free.</summary>
        public void MakeOnePiece(bool forceMakeContiguous = true)
        {
            foreach (var c in Twinlines.Where(a => a.Wirejoints.Count == 0))
            {   c.Wirejoints.Add(MidLie(c.Contour));
                Touched(c);
            }
            if (!forceMakeContiguous)
                foreach (var c in Islands)
                {   c.Wirejoints.Clear();
                    c.EndJoint = false;
                    Touched(c);
                }
        }

        /// <summary>The lie halfway along the line's length</summary>
        static double MidLie(Pline c)
        {
            double half = c.Perimeter / 2;
            for (int i = 0; i < c.Count; i++)
            {   double l = c[i].Length;
                if (half <= l || i == c.Count - 1)
                    return i + (l > 0 ? Math.Clamp(half / l, 0, 1) : 0);
                half -= l;
            }
            return 0;
        }

        void Touched(TraceCut cut)
        {
            cut.Dirty();
            cut.UserModified = true;
            SequenceDirty();
            Modified = true;
        }
    }
}
