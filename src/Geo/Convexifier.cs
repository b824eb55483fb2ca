namespace Geo;

/// <summary>Cuts a region into convex pieces (for tests that need convex, hole-free polygons, such as the no-fit
/// polygon against the outside of a sheet)</summary>
public static class Convexifier
{
    /// <summary>The region of the closed plines (even-odd: a pline inside another bounds a hole) cut into convex
    /// counter-clockwise trapezoids: at every node's X the region is cut vertically, and each strip's spans between
    /// crossing edges are the pieces. Arcs are taken as their chords (discretize curved plines first).</summary>
    public static IList<Pline> Convexify(IEnumerable<Pline> plines)
    {
        var edges = new List<(Point2 A, Point2 B)>();
        foreach (var pl in plines.Where(a => a.IsClosed && a.Count > 0))
            foreach (var s in pl.Segs)
                if (Math.Abs(s.A.X - s.B.X) > GeoTol.Eps)
                    edges.Add(s.A.X < s.B.X ? (s.A, s.B) : (s.B, s.A));
        var xs = edges.SelectMany(e => new[] { e.A.X, e.B.X }).OrderBy(x => x).ToList();
        var cuts = new List<double>();
        foreach (var x in xs)
            if (cuts.Count == 0 || x - cuts[^1] > GeoTol.Eps)
                cuts.Add(x);
        var res = new List<Pline>();
        for (int i = 0; i + 1 < cuts.Count; i++)
        {   double x0 = cuts[i], x1 = cuts[i + 1], xm = (x0 + x1) / 2;
            var across = edges.Where(e => e.A.X < xm && e.B.X > xm).OrderBy(e => YAt(e, xm)).ToList();
            for (int k = 0; k + 1 < across.Count; k += 2)
            {   var lo = across[k];
                var hi = across[k + 1];
                var p = new Pline();
                foreach (var pt in new[] { new Point2(x0, YAt(lo, x0)), new Point2(x1, YAt(lo, x1)),
                                           new Point2(x1, YAt(hi, x1)), new Point2(x0, YAt(hi, x0)) })
                    if (!p.Nodes.Any() || !p.Nodes.Last().EQ(pt, GeoTol.Eps))
                        p.Add(pt);                                              // a triangle where the edges meet
                if (p.Nodes.First().EQ(p.Nodes.Last(), GeoTol.Eps))
                    p = new Pline().AddM(p.Nodes.SkipLast(1).ToArray());
                p.Close();
                res.Add(p);
            }
        }
        return res;
    }

    static double YAt((Point2 A, Point2 B) e, double x) => e.A.Y + (e.B.Y - e.A.Y) * (x - e.A.X) / (e.B.X - e.A.X);
}
