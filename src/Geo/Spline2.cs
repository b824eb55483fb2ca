namespace Geo;

/// <summary>A smooth curve made of cubic Bezier pieces: Ctrl holds start, two handles and end of each piece
/// (3n+1 points; a closed spline ends where it starts).</summary>
public class Spline2
{
    public Spline2(IEnumerable<Point2> ctrl, bool closed) { Ctrl = [.. ctrl]; IsClosed = closed; }

    public List<Point2> Ctrl { get; }
    public bool IsClosed { get; }

    public Point2 Start => Ctrl[0];
    public Point2 End => Ctrl[^1];

    int Pieces => (Ctrl.Count - 1) / 3;

    /// <summary>The smooth curve through the points (tangents as in a Catmull-Rom spline). Null for fewer than
    /// two points.</summary>
    public static Spline2 FromThroughPoints(IList<Point2> pts, bool open)
    {
        if (pts == null || pts.Count < 2) return null;
        var p = pts.ToList();
        bool closed = !open;
        if (closed && p[^1].EQ(p[0])) p.RemoveAt(p.Count - 1);
        int n = p.Count;
        Point2 At(int i) => closed ? p[((i % n) + n) % n] : p[Math.Clamp(i, 0, n - 1)];
        var ctrl = new List<Point2> { p[0] };
        int pieces = closed ? n : n - 1;
        for (int i = 0; i < pieces; i++)
        {
            Point2 a = At(i), b = At(i + 1);
            ctrl.Add(a + (b - At(i - 1)) / 6);
            ctrl.Add(b - (At(i + 2) - a) / 6);
            ctrl.Add(b);
        }
        return new Spline2(ctrl, closed);
    }

    public Spline2 Clone() => new(Ctrl, IsClosed);

    /// <summary>Point of piece k at parameter t (0..1).</summary>
    Point2 Eval(int k, double t)
    {
        Point2 a = Ctrl[3 * k], b = Ctrl[3 * k + 1], c = Ctrl[3 * k + 2], d = Ctrl[3 * k + 3];
        double u = 1 - t, w0 = u * u * u, w1 = 3 * u * u * t, w2 = 3 * u * t * t, w3 = t * t * t;
        return new(w0 * a.X + w1 * b.X + w2 * c.X + w3 * d.X, w0 * a.Y + w1 * b.Y + w2 * c.Y + w3 * d.Y);
    }

    /// <summary>Points along the curve about pitch apart (ends included).</summary>
    List<Point2> Sample(double pitch)
    {
        var res = new List<Point2> { Ctrl[0] };
        for (int k = 0; k < Pieces; k++)
        {
            double len = Ctrl[3 * k].DistTo(Ctrl[3 * k + 1]) + Ctrl[3 * k + 1].DistTo(Ctrl[3 * k + 2]) + Ctrl[3 * k + 2].DistTo(Ctrl[3 * k + 3]);
            int m = Math.Clamp((int)Math.Ceiling(len / Math.Max(pitch, 1e-6)), 1, 10000);
            for (int j = 1; j <= m; j++) res.Add(Eval(k, (double)j / m));
        }
        return res;
    }

    /// <summary>The curve as lines about pitch long.</summary>
    public Pline DiscretizeToLines(double pitch)
    {
        var pts = Sample(pitch);
        var pl = new Pline(pts);
        return IsClosed ? pl.Close() : pl;
    }

    /// <summary>The curve as arcs, each through three successive samples about pitch apart.</summary>
    public Pline DiscretizeToArcs(double pitch)
    {
        var pts = Sample(pitch / 2);
        var pl = new Pline();
        int i = 0;
        for (; i + 2 < pts.Count; i += 2) pl.AddSeg(new Segment(pts[i], pts[i + 1], pts[i + 2]));
        if (i + 1 < pts.Count) pl.AddSeg(new Segment(pts[i], pts[i + 1]));
        return IsClosed ? pl.Close() : pl;
    }
}
