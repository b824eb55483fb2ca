using Clipper2Lib;

namespace Flux
{
    /// <summary>A region bounded by closed plines (the outline of a part or of a group of parts), with the polygon
    /// tests nesting needs: overlap and the no-fit polygon.</summary>
    public class Outline
    {
        public Outline(IEnumerable<Pline> plines, IEnumerable<Pline> holes = null)
        {
            Plines = plines.Where(a => a != null).ToList();
            Holes = holes?.ToList() ?? [];
        }
        public Outline(Pline pline) : this([pline]) { }

        public List<Pline> Plines { get; }
        /// <summary>Holes taken out of the region (where other regions may lie)</summary>
        public List<Pline> Holes { get; }
        public Bound2 ExactBound => new(Plines);

        /// <summary>A transformed copy</summary>
        public Outline Xform(Matrix2 m) => new(Plines.Select(a => a.Xformed(m)), Holes.Select(a => a.Xformed(m)));

        /// <summary>The region grown by dist all round (round corners)</summary>
        public Outline Inflated(double dist)
            => dist <= 0 ? this : new(PlineBoolean.FromPaths(Clipper.InflatePaths(Paths, dist, JoinType.Round, EndType.Polygon, 2, 6)));

        /// <summary>Do the two regions share area (touching is not overlapping)?</summary>
        public bool Overlaps(Outline other)
            => ExactBound.Intersects(other.ExactBound) && Clipper.Area(Clipper.Intersect(Paths, other.Paths, FillRule.NonZero, 6)) > 1e-4;

        /// <summary>The no-fit polygon of a moving outline round this one: the places of the moving outline's origin
        /// where the two overlap (this region grown by the moving one turned half round)</summary>
        public List<Pline> ComputeNFP(Outline moving)
        {
            var res = new PathsD();
            foreach (var a in Paths)
                foreach (var b in moving.Paths)
                {   var neg = new PathD(b.Select(p => new PointD(-p.x, -p.y)));
                    res.AddRange(Clipper.MinkowskiSum(neg, a, true));
                    res.Add(Clipper.TranslatePath(a, neg[0].x, neg[0].y));
                }
            return PlineBoolean.FromPaths(Clipper.Union(res, new PathsD(), FillRule.NonZero, 6)).ToList();
        }

        /// <summary>The steps to repeat an outline in rows and columns, from its no-fit polygon against itself:
        /// x0, y0 the shortest moves along X and Y that clear it, x1, y1 the moves that clear it whatever the other
        /// move is (the extent of the no-fit polygon)</summary>
        public static void GetStepValues(IEnumerable<Pline> nfp, out double x0, out double y0, out double x1, out double y1)
        {
            var pls = nfp.ToList();
            var b = new Bound2(pls);
            x1 = b.IsEmpty ? 0 : b.XMax;
            y1 = b.IsEmpty ? 0 : b.YMax;
            double Exit(Point2 end, Func<Point2, double> coord)
            {   var hits = pls.SelectMany(p => p.GetIntersections(Point2.Zero, end, false)).Select(h => coord(h.Item1)).ToList();
                return hits.Count == 0 ? 0 : hits.Max();
            }
            x0 = Math.Max(Exit(new Point2(x1 + 1, 0), p => p.X), 1e-3);
            y0 = Math.Max(Exit(new Point2(0, y1 + 1), p => p.Y), 1e-3);
            x1 = Math.Max(x1, x0);
            y1 = Math.Max(y1, y0);
        }

        internal PathsD Paths => mPaths ??= Holes.Count == 0 ? PlineBoolean.ToPaths(Plines.Where(a => a.IsClosed && a.Count > 0))
            : Clipper.Difference(PlineBoolean.ToPaths(Plines.Where(a => a.IsClosed && a.Count > 0)), PlineBoolean.ToPaths(Holes), FillRule.NonZero, 6);
        PathsD mPaths;
    }
}
