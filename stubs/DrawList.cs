// Renderer stand-in (part of Lux, see Lux.cs): the primitives recorded in one frame, and picking from them:
// 2D, the nearest primitive within a pixel tolerance; 3D, the nearest triangle hit by a ray.
using Lux;

namespace GLDraw;

/// <summary>The primitives drawn in one frame, in drawing order.</summary>
public sealed class DrawList
{
    public readonly List<Prim> Prims = [];

    /// <summary>The nearest primitive hit by <paramref name="ray"/> (Start is the eye side), with the hit point; null if none.</summary>
    public Prim RayPick(Line3 ray, out Point3 hit)
    {
        hit = Point3.Nil;
        Prim best = null;
        double bestT = double.MaxValue;
        var dir = ray.End - ray.Start;
        foreach (var prim in Prims)
        {
            if (prim.Kind != EPrim.Triangles || prim.VM == null)
                continue;
            for (int i = 0; i + 2 < prim.Tris.Length; i += 3)
            {
                double t = RayTriangle(ray.Start, dir, prim.Pts[prim.Tris[i]], prim.Pts[prim.Tris[i + 1]], prim.Pts[prim.Tris[i + 2]]);
                if (t >= 0 && t < bestT)
                {
                    bestT = t;
                    best = prim;
                }
            }
        }
        if (best != null)
            hit = ray.Start + dir * bestT;
        return best;
    }

    /// <summary>The primitive nearest to pixel <paramref name="pix"/> within <paramref name="tol"/> pixels; null if none.
    /// Later primitives win ties, as they are drawn on top.</summary>
    public Prim Pick2D(Func<Point3, Point2> toPixel, Point2 pix, double tol, out Point3 ptWorld)
    {
        ptWorld = Point3.Nil;
        Prim best = null;
        double bestD = tol;
        foreach (var prim in Prims)
        {
            if (prim.VM == null)
                continue;
            double d = PixelDist(prim, toPixel, pix, out var pt);
            if (d <= bestD)
            {
                bestD = d;
                best = prim;
                ptWorld = pt;
            }
        }
        return best;
    }

    static double PixelDist(Prim prim, Func<Point3, Point2> toPixel, Point2 pix, out Point3 near)
    {
        var pts = prim.Pts;
        near = pts.Length > 0 ? pts[0] : Point3.Nil;
        double best = double.MaxValue;
        switch (prim.Kind)
        {
            case EPrim.Points:
            case EPrim.Text:
            case EPrim.Disc:
                foreach (var p in pts)
                {
                    double d = Math.Max(0, toPixel(p).DistTo(pix) - prim.PixelRadius);
                    if (d < best) { best = d; near = p; }
                }
                return best;
            case EPrim.Triangles:
                return best;
        }
        int n = pts.Length;
        bool loop = prim.Kind is EPrim.Loop or EPrim.Fill;
        int step = prim.Kind == EPrim.Lines ? 2 : 1;
        int last = loop ? n : n - 1;
        for (int i = 0; i < last; i += step)
        {
            var a = pts[i];
            var b = pts[(i + 1) % n];
            var pa = toPixel(a);
            var pb = toPixel(b);
            double t = SegParam(pa, pb, pix);
            var q = new Point2(pa.X + (pb.X - pa.X) * t, pa.Y + (pb.Y - pa.Y) * t);
            double d = q.DistTo(pix);
            if (d < best) { best = d; near = a + (b - a) * t; }
        }
        if (n == 1)
        {
            best = toPixel(pts[0]).DistTo(pix);
            near = pts[0];
        }
        if (prim.Kind == EPrim.Fill && best > 0 && Inside(pts.Select(toPixel).ToList(), pix))
            best = 0;
        return best;
    }

    /// <summary>Parameter (0..1) of the point of segment ab nearest to p.</summary>
    static double SegParam(Point2 a, Point2 b, Point2 p)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
        if (len2 < 1e-18)
            return 0;
        return Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2, 0, 1);
    }

    /// <summary>Even-odd test of p against the polygon.</summary>
    static bool Inside(List<Point2> poly, Point2 p)
    {
        bool inside = false;
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
        {
            if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y)
             && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                inside = !inside;
        }
        return inside;
    }

    /// <summary>Möller-Trumbore: parameter along dir where the ray from o meets triangle abc, or -1.</summary>
    static double RayTriangle(Point3 o, Vector3 dir, Point3 a, Point3 b, Point3 c)
    {
        Vector3 e1 = b - a, e2 = c - a;
        var p = dir * e2;
        double det = e1.Dot(p);
        if (Math.Abs(det) < 1e-12)
            return -1;
        double inv = 1 / det;
        var s = o - a;
        double u = s.Dot(p) * inv;
        if (u < 0 || u > 1)
            return -1;
        var q = s * e1;
        double v = dir.Dot(q) * inv;
        if (v < 0 || u + v > 1)
            return -1;
        double t = e2.Dot(q) * inv;
        return t < 0 ? -1 : t;
    }
}
