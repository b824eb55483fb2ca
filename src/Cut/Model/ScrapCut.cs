namespace Flux
{
    /// <summary>The cuts that break the slug of a large hole into pieces small enough to fall through the slats:
    /// straight lines across the hole at the scrap grid spacing, in both directions.</summary>
    public class ScrapCut : LaserStep
    {
        /// <summary>A straight scrap cut</summary>
        public class CutPath
        {
            public CutPath(params Point2[] pts) => Pts = [.. pts];
            public List<Point2> Pts { get; }
        }

        public ScrapCut(PlineCut owner) : base(owner.Entity, owner.Config)
        {
            Owner = owner;
        }

        /// <summary>The hole cut whose slug this breaks</summary>
        public PlineCut Owner { get; }

        /// <summary>The lines, each kept a lead length inside the hole (made again after a settings edit)</summary>
        public List<CutPath> Paths
        {
            get
            {   if (mPathsGen != Sheaf.Generation)
                    (mPaths, mPathsGen) = (null, Sheaf.Generation);
                return mPaths ??= MakePaths();
            }
        }
        List<CutPath> mPaths;
        int mPathsGen;

        public void Dirty() => mPaths = null;

        /// <summary>The slug cut out (the area the scrap cuts break up)</summary>
        public IReadOnlyList<Pline> CutOuts => [Owner.Contour];

        /// <summary>Cut with the condition for the hole's size</summary>
        protected override double GeomArea => Owner.Contour.Area;

        public override IReadOnlyList<Pline> Toolpaths => Paths.Select(a => new Pline(a.Pts)).ToList();

        List<CutPath> MakePaths()
        {
            var c = Owner.Contour;
            var s = new SkeletonSettings(this);
            double grid = s.ScrapGridSize > 0 ? s.ScrapGridSize : 100, keep = s.ScrapGridAppLength;
            var b = c.Bound;
            var res = new List<CutPath>();
            for (int dir = 0; dir < 2; dir++)
            {   double lo = dir == 0 ? b.YMin : b.XMin, hi = dir == 0 ? b.YMax : b.XMax;
                int n = Math.Max(1, (int)Math.Floor((hi - lo) / grid));      // at least one line each way
                for (int k = 1; k <= n; k++)
                {   double v = lo + (hi - lo) * k / (n + 1);
                    var a = dir == 0 ? new Point2(b.XMin - 1, v) : new Point2(v, b.YMin - 1);
                    var e = dir == 0 ? new Point2(b.XMax + 1, v) : new Point2(v, b.YMax + 1);
                    var xs = c.GetIntersections(a, e, false).Select(x => x.Item1).OrderBy(p => p.DistTo(a)).ToList();
                    for (int i = 0; i + 1 < xs.Count; i += 2)
                    {   var d = (xs[i + 1] - xs[i]).Normalized();
                        var p0 = xs[i] + d * keep;
                        var p1 = xs[i + 1] - d * keep;
                        if (p0.DistTo(xs[i + 1]) > keep)
                            res.Add(new CutPath(p0, p1));
                    }
                }
            }
            return res;
        }

        public override CutStep Clone() => new ScrapCut(Owner) { SHDict = SHDict == null ? null : new(SHDict) };
    }
}
