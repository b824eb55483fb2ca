namespace Geo;

/// <summary>The smallest-area oriented bounding box of a pline (arcs within 0.01): one side of that box lies along
/// an edge of the convex hull, so each hull edge direction is tried.</summary>
public class OBBComputer
{
    public OBBComputer(Pline pline)
    {
        var hull = ConvexHull(pline.Discretize(0.01));
        double best = double.MaxValue;
        for (int i = 0; i < hull.Count; i++)
        {
            var u = (hull[(i + 1) % hull.Count] - hull[i]).Normalized();
            if (u.IsZero) continue;
            var v = new Vector2(-u.Y, u.X);
            double uMin = double.MaxValue, uMax = double.MinValue, vMin = double.MaxValue, vMax = double.MinValue;
            foreach (var p in hull)
            {
                var d = p - hull[0];
                double pu = d.Dot(u), pv = d.Dot(v);
                uMin = Math.Min(uMin, pu); uMax = Math.Max(uMax, pu);
                vMin = Math.Min(vMin, pv); vMax = Math.Max(vMax, pv);
            }
            double area = (uMax - uMin) * (vMax - vMin);
            if (area < best - 1e-12)
            {
                best = area;
                OBB = (uMax - uMin) >= (vMax - vMin) ? [u * (uMax - uMin), v * (vMax - vMin)] : [v * (vMax - vMin), u * (uMax - uMin)];
            }
        }
    }

    /// <summary>The box's two sides as vectors, the longer first (zero vectors for an empty pline).</summary>
    public Vector2[] OBB { get; } = [Vector2.Zero, Vector2.Zero];

    /// <summary>The box's length (X) and width (Y).</summary>
    public Vector2 OBBSize => new(OBB[0].Length, OBB[1].Length);

    /// <summary>Convex hull (monotone chain), counter-clockwise, without collinear points.</summary>
    static List<Point2> ConvexHull(List<Point2> pts)
    {
        var sorted = pts.Distinct().OrderBy(a => a.X).ThenBy(a => a.Y).ToList();
        if (sorted.Count < 3) return sorted;
        var hull = new List<Point2>();
        for (int pass = 0; pass < 2; pass++)
        {
            int start = hull.Count;
            foreach (var p in sorted)
            {
                while (hull.Count >= start + 2 && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                hull.Add(p);
            }
            hull.RemoveAt(hull.Count - 1);
            sorted.Reverse();
        }
        return hull;
    }

    static double Cross(Point2 o, Point2 a, Point2 b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
}
