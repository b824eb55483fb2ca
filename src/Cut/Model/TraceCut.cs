namespace Flux
{
    /// <summary>A cut along a contour: the head pierces on the scrap side of the contour, runs a straight lead-in to
    /// the start point and follows the contour once in its cutting direction, leaving gaps at the wire joints.</summary>
    public abstract partial class TraceCut : LaserStep
    {
        protected TraceCut(Entity2 entity, CutConfig config) : base(entity, config) { }

        /// <summary>The geometry cut (drawing coordinates)</summary>
        public abstract Pline Contour { get; }

        /// <summary>The contour as a drawing polyline entity (null if the step is not on one)</summary>
        public E2Pline EntityPline => Entity as E2Pline;

        /// <summary>Is the contour a hole (closed and not an outer contour)?</summary>
        public bool IsInner => Contour.IsClosed && !Contour.IsOuter;

        /// <summary>Where on the contour the cut starts (a lie: segment index + fraction): where the user put it, else
        /// by the pierce point rule (DefaultStartLie)</summary>
        public float StartLie
        {
            get => IsAppLieFixed ? FixedApproachLie : (float)DefaultStartLie(Contour);
            set => FixedApproachLie = value;
        }

        /// <summary>The start lie the user set (NaN: none, the rule decides)</summary>
        public float FixedApproachLie
        {
            get => mFixedLie;
            set { mFixedLie = value; mTraces = null; }
        }
        float mFixedLie = float.NaN;

        public bool IsAppLieFixed => !float.IsNaN(mFixedLie);

        /// <summary>Where on the contour the cut ends: at the start on a closed contour, at the far end of an open one</summary>
        public float EndLie => Contour.IsClosed ? StartLie : Reversed ? 0 : Contour.Count;

        /// <summary>Does an open cut start or end on the sheet edge?</summary>
        public bool StartsOnSheetEdge { get; set; }
        public bool EndsOnSheetEdge { get; set; }

        /// <summary>Leave a wire joint where the cut of a closed contour ends (the cut stops a joint width short)</summary>
        public bool EndJoint
        {
            get => mEndJoint;
            set { mEndJoint = value; mTraces = null; }
        }
        bool mEndJoint;

        protected override double GeomArea => Contour.Area;

        /// <summary>The point of the contour where the lead-in ends and the contour cut starts</summary>
        public Point2 ApproachBase => Contour.GetPointAt(StartLie);

        /// <summary>The cut runs against the contour's own direction</summary>
        public bool Reversed
        {
            get => mReversed ?? DefaultReversed();
            set { mReversed = value; mTraces = null; }
        }
        internal bool? mReversed;

        /// <summary>Lies (on the contour) of the wire joints, the small bridges left uncut so the part stays in the sheet</summary>
        public List<double> Wirejoints { get; } = [];
        public override bool IsWirejointed => Wirejoints.Count > 0 || EndJoint;

        /// <summary>Is the contour too small for a full lead-in?</summary>
        public bool IsTinyContour
        {
            get
            {   var b = Contour.Bound;
                return IsInner && Math.Min(b.Width, b.Height) < 4 * Settings.AppLength;
            }
        }

        /// <summary>The contour in cutting direction, starting and ending at ApproachBase</summary>
        public Pline Trace
        {
            get
            {   var c = Contour;
                var lie = StartLie;
                var t = new Pline();
                if (c.IsClosed)
                {   foreach (var s in c.Slice(lie, c.Count, false).Segs.Concat(c.Slice(0, lie, false).Segs))
                        t.AddSeg(s);
                    t.Close();
                }
                else
                    foreach (var s in c.Segs)
                        t.AddSeg(s);
                if (Reversed)
                    t.Reverse();
                return t;
            }
        }

        /// <summary>The straight lead-in from the pierce point to ApproachBase (null for open contours)</summary>
        public Pline LeadIn
        {
            get
            {   var c = Contour;
                if (!c.IsClosed)
                    return null;
                var b = c.Bound;
                double len = Settings.AppLength;
                if (IsInner)
                    len = Math.Min(len, Math.Min(b.Width, b.Height) / 4);           // stay well inside a small hole
                if (len <= GeoTol.Eps)
                    return null;
                var basePt = ApproachBase;
                var pierce = basePt + ScrapSide(c, StartLie) * len;
                return Pline.MakeLine(pierce, basePt);
            }
        }

        /// <summary>The pierce point</summary>
        public Point2 Start => LeadIn?.P1 ?? Trace.P1;

        /// <summary>What the head cuts: the lead-in joined to the trace, split at the wire joints (made again after a
        /// settings edit)</summary>
        public List<Pline> TracesReal
        {
            get
            {   if (mTracesGen != Sheaf.Generation)
                    (mTraces, mTracesGen) = (null, Sheaf.Generation);
                return mTraces ??= MakeTraces();
            }
        }
        List<Pline> mTraces;
        int mTracesGen;

        /// <summary>Where the head leaves the contour at the end of the cut</summary>
        public Point2 EscapeBase => TracesReal[^1].P2;

        /// <summary>Does the cut run over the contour at lie (false in a wire joint gap)? atEnds counts the ends of
        /// the gaps as cut.</summary>
        public bool ContainsLie(double lie, bool atEnds)
        {
            var pt = Contour.GetPointAt(lie);
            return TracesReal.Any(p => p.DistTo(pt) <= 1e-6 && (atEnds || !p.P1.EQ(pt, 1e-6) && !p.P2.EQ(pt, 1e-6)));
        }

        /// <summary>Does the cut run over node i of the contour?</summary>
        public bool ContainsNode(int i) => ContainsLie(i, true);

        /// <summary>Is the contour cut with a chamfer (BD)?</summary>
        public bool HasBevel => BD?.IsBevel == true;

        /// <summary>The first path cut (lead-in and trace up to the first joint)</summary>
        public Pline Trace0 => TracesReal[0];

        public override IReadOnlyList<Pline> Toolpaths => TracesReal;

        /// <summary>Forget the paths made (after the contour or the settings changed)</summary>
        public void Dirty() => mTraces = null;

        public override bool Flip(bool doIt)
        {
            if (doIt)
                Reversed = !Reversed;
            return true;
        }

        /// <summary>Is other the same shape (moved, turned) with the start at the same place? xfm maps this onto other.</summary>
        public bool SimilarTo(TraceCut other, out Matrix2 xfm)
        {
            xfm = Contour.SimilarTo(other.Contour, false, 1e-3);
            return xfm != null && (Contour.GetPointAt(StartLie) * xfm).EQ(other.ApproachBase, 1e-3);
        }

        List<Pline> MakeTraces()
        {
            var trace = Trace;
            var path = new Pline();
            if (LeadIn is { } lead)
                path.AddSeg(lead[0]);
            foreach (var s in trace.Segs)
                path.AddSeg(s);
            double w = new CutCAMSettings(this).WirejointWidth;
            if (EndJoint && Contour.IsClosed && path.Perimeter > w)
                path = SliceByLength(path, 0, path.Perimeter - w);
            if (Wirejoints.Count == 0)
                return [path];
            // cut the path at the joints (lies measured along the trace from its start)
            var c = Contour;
            double leadLen = path.Perimeter - trace.Perimeter + (EndJoint ? w : 0);
            var gaps = Wirejoints.Select(j => DistAlong(trace, c.GetPointAt(j)) + leadLen).OrderBy(a => a).ToList();
            var res = new List<Pline>();
            double from = 0;
            foreach (var g in gaps)
            {   double a = g - w / 2, b = g + w / 2;
                if (a > from + GeoTol.Eps)
                    res.Add(SliceByLength(path, from, a));
                from = Math.Max(from, b);
            }
            if (path.Perimeter > from + GeoTol.Eps)
                res.Add(SliceByLength(path, from, path.Perimeter));
            return res;
        }

        static double DistAlong(Pline p, Point2 pt)
        {
            double lie = p.GetLie(pt);
            int i = (int)Math.Floor(lie);
            return p.Segs.Take(i).Sum(s => s.Length) + (i < p.Count ? p[i].Length * (lie - i) : 0);
        }

        static Pline SliceByLength(Pline p, double a, double b) => p.Slice(LieAt(p, a), LieAt(p, b), false);

        static double LieAt(Pline p, double len)
        {
            for (int i = 0; i < p.Count; i++)
            {   var l = p[i].Length;
                if (len <= l || i == p.Count - 1)
                    return i + (l > 0 ? Math.Clamp(len / l, 0, 1) : 0);
                len -= l;
            }
            return 0;
        }

        /// <summary>Unit vector pointing from the contour at lie into the scrap: into a hole, out of an outer contour</summary>
        public static Vector2 ScrapSide(Pline c, double lie)
        {
            var n = c.GetNormalAt(lie);                                             // right of travel
            var inward = c.Winding == EWinding.CCW ? -n : n;
            return c.IsOuter ? -inward : inward;
        }

        /// <summary>The pierce point rule: start in the middle of the longest straight segment (away from the corners),
        /// or at the start of the contour if it has none</summary>
        public static double DefaultStartLie(Pline c)
        {
            int best = -1;
            double len = 0;
            for (int i = 0; i < c.Count; i++)
                if (!c[i].IsCurved && c[i].Length > len + GeoTol.Eps)
                {   best = i;
                    len = c[i].Length;
                }
            return best < 0 ? 0 : best + 0.5;
        }

        /// <summary>The direction from the page settings: holes run CCW if InnerCCW, outer contours CCW if OuterCCW</summary>
        bool DefaultReversed()
        {
            var c = Contour;
            if (!c.IsClosed || Config == null)
                return false;
            var page = new Sheaf(this);
            bool ccw = c.IsOuter ? page.GetB(SH.OuterCCW) : page.GetB(SH.InnerCCW);
            return (c.Winding == EWinding.CCW) != ccw;
        }
    }
}
