using System.Windows;
using Geo3D;

namespace Flux;

/// <summary>2D helpers of the static Geo class: short constructors, angles, intersections and tangent circles
/// (the 3D part is in Geo3.cs). Lines here are infinite lines through two points.</summary>
public static partial class Geo
{
    public const double HALFPI = Math.PI / 2;

    public static Point2 P2(double x, double y) => new(x, y);

    /// <summary>Points from pairs of coordinates.</summary>
    public static Point2[] P2(params double[] xy)
    {
        var res = new Point2[xy.Length / 2];
        for (int i = 0; i < res.Length; i++) res[i] = new(xy[2 * i], xy[2 * i + 1]);
        return res;
    }

    public static NPoint2 P2N(int x, int y) => new(x, y);
    public static Vector2 V2(double x, double y) => new(x, y);

    /// <summary>WPF thickness, the same on all sides.</summary>
    public static Thickness Thk(double all) => new(all);

    /// <summary>WPF thickness: left, top, right, bottom.</summary>
    public static Thickness Thk(double left, double top, double right, double bottom) => new(left, top, right, bottom);

    /// <summary>The angle brought into -pi (excluded) .. pi.</summary>
    public static double NormalizeAngle(double a)
    {
        if (double.IsNaN(a) || double.IsInfinity(a)) return a;
        a %= 2 * Math.PI;
        if (a <= -Math.PI) a += 2 * Math.PI;
        else if (a > Math.PI) a -= 2 * Math.PI;
        return a;
    }

    /// <summary>-1, 0 or 1.</summary>
    public static int Sign(double v) => v > 0 ? 1 : v < 0 ? -1 : 0;

    /// <summary>Intersection of the infinite lines a-b and c-d; false if they are parallel (or degenerate).</summary>
    public static bool LineXLine(Point2 a, Point2 b, Point2 c, Point2 d, out Point2 x, double angTol = 1e-12)
    {
        double rx = b.X - a.X, ry = b.Y - a.Y, sx = d.X - c.X, sy = d.Y - c.Y;
        double den = rx * sy - ry * sx, lr = Math.Sqrt(rx * rx + ry * ry), ls = Math.Sqrt(sx * sx + sy * sy);
        if (lr < 1e-300 || ls < 1e-300 || Math.Abs(den) <= angTol * lr * ls) { x = Point2.Nil; return false; }
        double t = ((c.X - a.X) * sy - (c.Y - a.Y) * sx) / den;
        x = new(a.X + t * rx, a.Y + t * ry);
        return true;
    }

    /// <summary>Intersection of the infinite lines a-b and c-d into x (left unchanged if they are parallel).</summary>
    public static bool LineXLine(Point2 a, Point2 b, Point2 c, Point2 d, ref Point2 x)
    {
        if (!LineXLine(a, b, c, d, out Point2 p)) return false;
        x = p;
        return true;
    }

    /// <summary>Crossing points of two circles (one point when they touch); false if they do not meet or are
    /// the same circle.</summary>
    public static bool CircleXCircle(Point2 c1, double r1, Point2 c2, double r2, out Point2[] pts)
    {
        pts = [];
        double d = c1.DistTo(c2), eps = 1e-9 * Math.Max(1, Math.Max(r1, r2));
        if (d < eps) return false;
        if (d > r1 + r2 + eps || d < Math.Abs(r1 - r2) - eps) return false;
        double a = (d * d + r1 * r1 - r2 * r2) / (2 * d);
        double h2 = r1 * r1 - a * a;
        var u = (c2 - c1) / d;
        var m = c1 + u * a;
        if (h2 <= eps * eps * 1e6 || Math.Abs(d - (r1 + r2)) <= eps || Math.Abs(d - Math.Abs(r1 - r2)) <= eps)
        {
            pts = [m];
            return true;
        }
        double h = Math.Sqrt(h2);
        var n = new Vector2(-u.Y, u.X) * h;
        pts = [m + n, m - n];
        return true;
    }

    /// <summary>The crossing of two circles nearest to pin into res. Circles that just miss each other (as
    /// tangent circles do by rounding) give the point on the line of centres.</summary>
    public static bool CircleXCircleClosest(Point2 pin, Point2 c1, double r1, Point2 c2, double r2, ref Point2 res)
    {
        if (CircleXCircle(c1, r1, c2, r2, out var pts))
        {
            res = pts.MinBy(p => p.DistToSq(pin));
            return true;
        }
        double d = c1.DistTo(c2);
        if (d < 1e-12) return false;
        double gap = Math.Min(Math.Abs(d - (r1 + r2)), Math.Abs(d - Math.Abs(r1 - r2)));
        if (gap > 1e-6 * Math.Max(1, Math.Max(r1, r2))) return false;
        // touching: the point on the line of centres at r1 from c1 (on the side where c2's circle is)
        bool inner = Math.Abs(d - Math.Abs(r1 - r2)) < Math.Abs(d - (r1 + r2));
        var u = (c2 - c1) / d;
        res = inner && r2 > r1 ? c1 - u * r1 : c1 + u * r1;
        return true;
    }

    /// <summary>Centre of the circle of radius r through a and b: left of a->b, or right of it if right is set.
    /// Nil if r is too small.</summary>
    public static Point2 Get2PCircleCenter(Point2 a, Point2 b, double r, bool right)
    {
        double d = a.DistTo(b);
        if (d < 1e-12 || r < d / 2 - 1e-9) return Point2.Nil;
        double h = Math.Sqrt(Math.Max(0, r * r - d * d / 4));
        var m = a.Midpoint(b);
        var n = new Vector2(-(b.Y - a.Y) / d, (b.X - a.X) / d);
        return right ? m - n * h : m + n * h;
    }

    /// <summary>Centre of the circle through three points (Nil if they are in line).</summary>
    public static Point2 Get3PCircleCenter(Point2 a, Point2 b, Point2 c)
    {
        double bx = b.X - a.X, by = b.Y - a.Y, cx = c.X - a.X, cy = c.Y - a.Y;
        double d = 2 * (bx * cy - by * cx);
        double scale = Math.Max(bx * bx + by * by, cx * cx + cy * cy);
        if (Math.Abs(d) <= 1e-12 * scale) return Point2.Nil;
        double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
        return new(a.X + (cy * b2 - by * c2) / d, a.Y + (bx * c2 - cx * b2) / d);
    }

    /// <summary>True if all points lie within tol of the line through the two farthest apart.</summary>
    public static bool AreLinear(IList<Point3> pts, double tol)
    {
        if (pts.Count < 3) return true;
        Point3 a = pts[0], b = pts.MaxBy(p => p.DistTo(a));
        a = pts.MaxBy(p => p.DistTo(b));
        double len = a.DistTo(b);
        if (len <= tol) return true;
        return pts.All(p => ((p - a) * (b - a)).Length / len <= tol);
    }

    /// <summary>WPF-style dash pattern (in stroke widths) of a line type; empty for solid lines.</summary>
    public static double[] GetDashArray(ELType t) => t switch
    {
        ELType.Dotted => [1, 3],
        ELType.Dashed => [6, 3],
        ELType.DashDot => [6, 3, 1, 3],
        ELType.DashDot2 => [12, 3, 1, 3],
        ELType.Dash => [4, 4],
        ELType.Dash2 => [8, 4],
        ELType.DashDot3 => [6, 3, 1, 3, 1, 3],
        ELType.DashDot4 => [12, 3, 1, 3, 1, 3],
        ELType.LongDashed => [12, 4],
        ELType.Roadway => [12, 3, 3, 3],
        _ => [],
    };

    // ---- tangent circles ----

    /// <summary>The point where a circle about cen touches the line or circle of s.</summary>
    static Point2 TouchPoint(Segment s, Point2 cen)
        => s.IsCurved ? s.Center.RadialMove(s.Radius, s.Center.AngleTo(cen)) : cen.SnapToLine(s.A, s.B);

    /// <summary>Curves on which centres of radius-r circles tangent to s lie: the two parallel lines, or the
    /// concentric circles of radius R+r and |R-r|.</summary>
    static IEnumerable<Segment> CentreCurves(Segment s, double r)
    {
        if (!s.IsCurved) { yield return s.Offset(r); yield return s.Offset(-r); yield break; }
        double R = s.Radius;
        yield return new Segment(s.Center.Move(R + r, 0), s.Center, s.Center.Move(R + r, 0), true);
        if (Math.Abs(R - r) > 1e-9) yield return new Segment(s.Center.Move(Math.Abs(R - r), 0), s.Center, s.Center.Move(Math.Abs(R - r), 0), true);
    }

    /// <summary>Centre of the circle of radius r tangent to s0 and s1 (as infinite lines / full circles), the one
    /// whose touch points are nearest to the picks p0 (on s0) and p1 (on s1). Nil if there is none.</summary>
    public static Point2 GetTTRCircle(Segment s0, Segment s1, Point2 p0, Point2 p1, double r)
    {
        if (r <= 0) return Point2.Nil;
        Point2 best = Point2.Nil; double bestScore = double.MaxValue;
        foreach (var c0 in CentreCurves(s0, r))
            foreach (var c1 in CentreCurves(s1, r))
                foreach (var c in c0.GetIntersections(c1, true, true))
                {
                    double score = TouchPoint(s0, c).DistTo(p0) + TouchPoint(s1, c).DistTo(p1);
                    if (score < bestScore) { bestScore = score; best = c; }
                }
        return best;
    }

    /// <summary>Centre of the circle of radius r tangent to s0 on the side of p1, nearest to p1 (p0 is the pick
    /// on s0 and chooses the branch of a circle s0 when p1 is on it).</summary>
    public static Point2 GetTRCircle(Segment s0, Point2 p0, Point2 p1, double r)
    {
        if (r <= 0) return Point2.Nil;
        var side = p1;
        if (s0.DistTo(p1, true) < 1e-9) side = p0;
        Point2 best = Point2.Nil; double bd = double.MaxValue;
        foreach (var c in CentreCurves(s0, r))
        {
            var q = c.IsCurved ? p1.SnapToCircle(c.Center, c.Radius) : p1.SnapToLine(c.A, c.B);
            // the centre must be on the same side of s0 as the mouse
            bool sameSide = s0.IsCurved
                ? (q.DistTo(s0.Center) > s0.Radius) == (side.DistTo(s0.Center) > s0.Radius)
                : q.Side(s0.A, s0.B) == side.Side(s0.A, s0.B);
            double d = q.DistTo(p1) + (sameSide ? 0 : 1e9);
            if (d < bd) { bd = d; best = q; }
        }
        return best;
    }

    /// <summary>The circle (centre, radius) tangent to three lines or circles, the one whose touch points are
    /// nearest to the picks p0, p1, p2. Null if there is none.</summary>
    public static Tuple<Point2, double> GetTTTCircle(Segment s0, Segment s1, Segment s2, Point2 p0, Point2 p1, Point2 p2)
    {
        var segs = new[] { s0, s1, s2 };
        var picks = new[] { p0, p1, p2 };
        Tuple<Point2, double> best = null; double bestScore = double.MaxValue;
        for (int signs = 0; signs < 8; signs++)
        {
            var rows = new double[3][];
            for (int i = 0; i < 3; i++) rows[i] = Constraint(segs[i], (signs >> i & 1) == 0 ? 1 : -1);
            foreach (var (c, r) in SolveApollonius(rows, segs))
            {
                if (r <= 1e-9 || double.IsNaN(r)) continue;
                double score = 0;
                for (int i = 0; i < 3; i++) score += TouchPoint(segs[i], c).DistTo(picks[i]);
                if (score < bestScore) { bestScore = score; best = Tuple.Create(c, r); }
            }
        }
        return best;
    }

    // Each tangency is q*(x^2+y^2-r^2) + a*x + b*y + c*r + d = 0 with q = 0 for a line
    // (signed distance = sigma*r) and q = 1 for a circle (|centre - C| = R + sigma*r, squared).
    static double[] Constraint(Segment s, int sigma)
    {
        if (!s.IsCurved)
        {
            var n = Vector2.UnitVec(s.Slope + Math.PI / 2);
            return [0, n.X, n.Y, -sigma, -(n.X * s.A.X + n.Y * s.A.Y)];
        }
        Point2 C = s.Center; double R = s.Radius;
        return [1, -2 * C.X, -2 * C.Y, -2 * sigma * R, C.X * C.X + C.Y * C.Y - R * R];
    }

    static IEnumerable<(Point2, double)> SolveApollonius(double[][] rows, Segment[] segs)
    {
        var quad = rows.Where(r => r[0] != 0).ToList();
        var lin = rows.Where(r => r[0] == 0).Select(r => r[1..]).ToList();
        for (int k = 1; k < quad.Count; k++) lin.Add([quad[k][1] - quad[0][1], quad[k][2] - quad[0][2], quad[k][3] - quad[0][3], quad[k][4] - quad[0][4]]);
        if (quad.Count == 0)
        {
            // three linear equations in x, y, r
            var sol = Solve3(lin[0], lin[1], lin[2]);
            if (sol != null) yield return (new Point2(sol[0], sol[1]), sol[2]);
            yield break;
        }
        // two linear equations: the solutions form a line u + t*v in (x, y, r); put it into the quadratic
        double[] e1 = lin[0], e2 = lin[1];
        double[] v = [e1[1] * e2[2] - e1[2] * e2[1], e1[2] * e2[0] - e1[0] * e2[2], e1[0] * e2[1] - e1[1] * e2[0]];
        double vv = v[0] * v[0] + v[1] * v[1] + v[2] * v[2];
        if (vv < 1e-24) yield break;
        // particular solution: least-norm point satisfying both equations
        double[] u = ParticularSolution(e1, e2);
        if (u == null) yield break;
        var q = quad[0];
        // Q(p) = x^2 + y^2 - r^2 + a x + b y + c r + d
        double A = v[0] * v[0] + v[1] * v[1] - v[2] * v[2];
        double B = 2 * (u[0] * v[0] + u[1] * v[1] - u[2] * v[2]) + q[1] * v[0] + q[2] * v[1] + q[3] * v[2];
        double Cc = u[0] * u[0] + u[1] * u[1] - u[2] * u[2] + q[1] * u[0] + q[2] * u[1] + q[3] * u[2] + q[4];
        var ts = new List<double>();
        if (Math.Abs(A) < 1e-14 * vv) { if (Math.Abs(B) > 1e-300) ts.Add(-Cc / B); }
        else
        {
            double disc = B * B - 4 * A * Cc;
            if (disc < 0 && disc > -1e-9 * B * B) disc = 0;
            if (disc >= 0) { double sq = Math.Sqrt(disc); ts.Add((-B + sq) / (2 * A)); ts.Add((-B - sq) / (2 * A)); }
        }
        foreach (var t in ts) yield return (new Point2(u[0] + t * v[0], u[1] + t * v[1]), u[2] + t * v[2]);
    }

    static double[] ParticularSolution(double[] e1, double[] e2)
    {
        // minimise |p| subject to n1.p = -d1, n2.p = -d2: p = N^T (N N^T)^-1 (-d)
        double a11 = e1[0] * e1[0] + e1[1] * e1[1] + e1[2] * e1[2], a12 = e1[0] * e2[0] + e1[1] * e2[1] + e1[2] * e2[2];
        double a22 = e2[0] * e2[0] + e2[1] * e2[1] + e2[2] * e2[2], det = a11 * a22 - a12 * a12;
        if (Math.Abs(det) < 1e-24) return null;
        double l1 = (-e1[3] * a22 + e2[3] * a12) / det, l2 = (-e2[3] * a11 + e1[3] * a12) / det;
        return [l1 * e1[0] + l2 * e2[0], l1 * e1[1] + l2 * e2[1], l1 * e1[2] + l2 * e2[2]];
    }

    static double[] Solve3(double[] r0, double[] r1, double[] r2)
    {
        double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i)
            => a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        double det = Det(r0[0], r0[1], r0[2], r1[0], r1[1], r1[2], r2[0], r2[1], r2[2]);
        if (Math.Abs(det) < 1e-14) return null;
        double[] b = [-r0[3], -r1[3], -r2[3]];
        return
        [
            Det(b[0], r0[1], r0[2], b[1], r1[1], r1[2], b[2], r2[1], r2[2]) / det,
            Det(r0[0], b[0], r0[2], r1[0], b[1], r1[2], r2[0], b[2], r2[2]) / det,
            Det(r0[0], r0[1], b[0], r1[0], r1[1], b[1], r2[0], r2[1], b[2]) / det,
        ];
    }
}
