namespace Geo;

/// <summary>One piece of a polyline: a straight line from A to B, or a circular arc from A to B about Center
/// (a full circle when A equals B and the circle flag is set). Lies are the 0..1 parameters along it.</summary>
public partial struct Segment
{
    Point2 mA, mB, mCenter;
    bool mCCW, mCircle;

    /// <summary>A straight line from a to b.</summary>
    public Segment(Point2 a, Point2 b) { mA = a; mB = b; mCenter = Point2.Nil; mCCW = false; mCircle = false; }

    /// <summary>An arc from a to b about center, counter-clockwise if ccw (a full circle if a equals b).</summary>
    public Segment(Point2 a, Point2 center, Point2 b, bool ccw)
    {
        mA = a; mB = b; mCenter = center; mCCW = ccw; mCircle = !center.IsNil && a.EQ(b, 1e-9);
    }

    /// <summary>The arc from a through mid to b (a line if the three points are in line).</summary>
    public Segment(Point2 a, Point2 mid, Point2 b)
    {
        mA = a; mB = b; mCircle = false;
        mCenter = Flux.Geo.Get3PCircleCenter(a, mid, b);
        mCCW = !mCenter.IsNil && mid.Side(a, b) < 0;
    }

    public readonly Point2 A => mA;
    public readonly Point2 B => mB;
    public readonly Point2 Center => mCenter;
    public readonly bool IsCurved => !mCenter.IsNil;
    public readonly bool IsCCW => mCCW;
    public readonly bool IsCircle => mCircle && IsCurved;
    public readonly double Radius => IsCurved ? mCenter.DistTo(mA) : 0;

    /// <summary>Makes this arc a full circle (or back to an arc).</summary>
    public void SetCircle(bool circle) => mCircle = circle && IsCurved;

    /// <summary>Signed sweep of the arc in radians (positive counter-clockwise), 0 for a line.</summary>
    public readonly double AngularSpan
    {
        get
        {
            if (!IsCurved) return 0;
            if (IsCircle) return mCCW ? 2 * Math.PI : -2 * Math.PI;
            double a0 = mCenter.AngleTo(mA), a1 = mCenter.AngleTo(mB);
            double d = Flux.Geo.NormalizeAngle(mCCW ? a1 - a0 : a0 - a1);
            if (d < 0) d += 2 * Math.PI;
            return mCCW ? d : -d;
        }
    }

    public readonly bool IsMajorArc => IsCurved && Math.Abs(AngularSpan) > Math.PI;
    public readonly double Length => IsCurved ? Radius * Math.Abs(AngularSpan) : mA.DistTo(mB);

    /// <summary>Direction from A to B (radians).</summary>
    public readonly double Slope => mA.AngleTo(mB);

    /// <summary>The point halfway along the segment.</summary>
    public readonly Point2 Midpoint => GetPointAt(0.5);

    /// <summary>The point at a lie; lies outside 0..1 run on along the line or the circle.</summary>
    public readonly Point2 GetPointAt(double lie)
    {
        if (!IsCurved) return new(mA.X + (mB.X - mA.X) * lie, mA.Y + (mB.Y - mA.Y) * lie);
        return mCenter.RadialMove(Radius, mCenter.AngleTo(mA) + AngularSpan * lie);
    }

    /// <summary>The lie of the point's projection on the line or circle (beyond 0..1 when it falls outside).</summary>
    public readonly double GetLie(Point2 pt)
    {
        if (!IsCurved)
        {
            double dx = mB.X - mA.X, dy = mB.Y - mA.Y, len2 = dx * dx + dy * dy;
            return len2 < 1e-300 ? 0 : ((pt.X - mA.X) * dx + (pt.Y - mA.Y) * dy) / len2;
        }
        double span = Math.Abs(AngularSpan);
        double a = (mCenter.AngleTo(pt) - mCenter.AngleTo(mA)) * (mCCW ? 1 : -1);
        a %= 2 * Math.PI;
        if (a < 0) a += 2 * Math.PI;
        if (2 * Math.PI - a < GeoTol.AngEps) a = 0;
        if (IsCircle || a <= span) return a / span;
        double past = a - span, before = 2 * Math.PI - a;
        return before < past ? -before / span : a / span;
    }

    /// <summary>Tangent direction (radians) at a lie, in the sense A to B.</summary>
    public readonly double GetSlopeAt(double lie)
    {
        if (!IsCurved) return Slope;
        return mCenter.AngleTo(GetPointAt(lie)) + (mCCW ? Math.PI / 2 : -Math.PI / 2);
    }

    /// <summary>Closest point of the segment itself to pt.</summary>
    public readonly Point2 GetClosestPoint(Point2 pt)
    {
        if (!IsCurved) return pt.SnapToLineSeg(mA, mB);
        double lie = GetLie(pt);
        if (lie >= 0 && lie <= 1) return pt.SnapToCircle(mCenter, Radius);
        return pt.DistToSq(mA) <= pt.DistToSq(mB) ? mA : mB;
    }

    /// <summary>Distance from pt to the segment, or to its infinite line / full circle if extended.</summary>
    public readonly double DistTo(Point2 pt, bool extended = false)
    {
        if (extended) return IsCurved ? Math.Abs(pt.DistTo(mCenter) - Radius) : pt.DistToLine(mA, mB);
        return pt.DistTo(GetClosestPoint(pt));
    }

    /// <summary>Square of <see cref="DistTo"/>.</summary>
    public readonly double DistToSq(Point2 pt, bool extended) { double d = DistTo(pt, extended); return d * d; }

    public readonly bool IsCloseTo(Point2 pt, double tol) => DistTo(pt, false) <= tol;

    /// <summary>Same geometry (either direction) within eps.</summary>
    public readonly bool EQ(Segment b, double eps = GeoTol.Eps)
    {
        if (IsCurved != b.IsCurved) return false;
        if (IsCurved && (!mCenter.EQ(b.mCenter, eps) || IsCircle != b.IsCircle)) return false;
        if (IsCircle) return Math.Abs(Radius - b.Radius) <= eps;
        if (mA.EQ(b.mA, eps) && mB.EQ(b.mB, eps)) return !IsCurved || mCCW == b.mCCW;
        return mA.EQ(b.mB, eps) && mB.EQ(b.mA, eps) && (!IsCurved || mCCW != b.mCCW);
    }

    /// <summary>Lines on one infinite line, or arcs on one circle.</summary>
    public readonly bool IsExtensionOf(Segment b, double eps = GeoTol.Eps)
    {
        if (IsCurved != b.IsCurved) return false;
        if (IsCurved) return mCenter.EQ(b.mCenter, eps) && Math.Abs(Radius - b.Radius) <= eps;
        return IsParallelTo(b) && b.mA.DistToLine(mA, mB) <= eps;
    }

    public readonly bool IsParallelTo(Segment b)
        => !IsCurved && !b.IsCurved && Math.Abs(Math.Sin(b.Slope - Slope)) < GeoTol.AngEps * 1000;

    public readonly bool IsPerpendicularTo(Segment b)
        => !IsCurved && !b.IsCurved && Math.Abs(Math.Cos(b.Slope - Slope)) < GeoTol.AngEps * 1000;

    /// <summary>The segment moved sideways by dist, positive to the left of A-to-B (towards the centre of a
    /// counter-clockwise arc).</summary>
    public readonly Segment Offset(double dist)
    {
        if (!IsCurved)
        {
            var n = Vector2.UnitVec(Slope + Math.PI / 2) * dist;
            return new Segment(mA + n, mB + n);
        }
        double r = Radius, r2 = mCCW ? r - dist : r + dist;
        var s = new Segment(mCenter + (mA - mCenter) * (r2 / r), mCenter, mCenter + (mB - mCenter) * (r2 / r), mCCW);
        s.mCircle = mCircle;
        return s;
    }

    public readonly Segment Reversed()
    {
        var s = this;
        s.mA = mB; s.mB = mA; s.mCCW = !mCCW;
        return s;
    }

    /// <summary>The segment transformed by m (a mirroring transform flips the arc direction).</summary>
    public readonly Segment Xformed(Matrix2 m)
    {
        if (m == null) return this;
        var s = this;
        s.mA = mA * m; s.mB = mB * m;
        if (IsCurved) { s.mCenter = mCenter * m; s.mCCW = m.Determinant < 0 ? !mCCW : mCCW; }
        return s;
    }

    /// <summary>A pline made of this segment alone.</summary>
    public readonly Pline ToPline() => new Pline().AddSeg(this);

    /// <summary>Lies (strictly inside; for a full circle also its start) where the arc passes the 0, 90, 180 and 270 degree points.</summary>
    public readonly double[] GetInteriorQuadrantLies()
    {
        if (!IsCurved) return [];
        var res = new List<double>();
        for (int q = 0; q < 4; q++)
        {
            double lie = GetLie(mCenter.RadialMove(Radius, q * Math.PI / 2));
            if (lie > 1e-9 && lie < 1 - 1e-9) res.Add(lie);
            else if (IsCircle) res.Add(0);
        }
        res.Sort();
        return [.. res];
    }

    /// <summary>Cubic Bezier control points (start, c1, c2, end per piece) for this arc, one piece per
    /// quarter turn at most.</summary>
    public readonly void ToBeziers(List<Point2> curves)
    {
        if (!IsCurved) { curves.AddRange([mA, mA + (mB - mA) / 3, mA + (mB - mA) * (2.0 / 3), mB]); return; }
        double span = AngularSpan, r = Radius, a0 = mCenter.AngleTo(mA);
        int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(span) / (Math.PI / 2) - 1e-9));
        double d = span / n, k = 4.0 / 3 * Math.Tan(d / 4);
        for (int i = 0; i < n; i++)
        {
            double t0 = a0 + i * d, t1 = t0 + d;
            Point2 p0 = mCenter.RadialMove(r, t0), p3 = mCenter.RadialMove(r, t1);
            curves.Add(p0);
            curves.Add(p0 + new Vector2(-Math.Sin(t0), Math.Cos(t0)) * (k * r));
            curves.Add(p3 - new Vector2(-Math.Sin(t1), Math.Cos(t1)) * (k * r));
            curves.Add(p3);
        }
    }

    /// <summary>True if the lie falls on the segment (within tolerance).</summary>
    readonly bool LieInside(double lie, Point2 pt, double eps)
    {
        if (IsCircle) return true;
        if (lie >= 0 && lie <= 1) return true;
        return pt.DistTo(lie < 0 ? mA : mB) <= eps;
    }

    /// <summary>Intersections with another segment; with extendOther the other runs on as infinite line or full
    /// circle, with extendThis this one does. Returns null (when nullIfNone) or an empty array if none.</summary>
    public readonly Point2[] GetIntersections(Segment other, bool extendOther = false, bool extendThis = false, bool nullIfNone = false)
    {
        var raw = new List<Point2>();
        if (!IsCurved && !other.IsCurved) LineXLine(mA, mB, other.mA, other.mB, raw);
        else if (!IsCurved) LineXCircle(mA, mB, other.mCenter, other.Radius, raw);
        else if (!other.IsCurved) LineXCircle(other.mA, other.mB, mCenter, Radius, raw);
        else CircleXCircle(mCenter, Radius, other.mCenter, other.Radius, raw);
        var res = new List<Point2>();
        foreach (var p in raw)
        {
            if (!extendThis && !LieInside(GetLie(p), p, GeoTol.Eps)) continue;
            if (!extendOther && !other.LieInside(other.GetLie(p), p, GeoTol.Eps)) continue;
            if (!res.Any(q => q.EQ(p))) res.Add(p);
        }
        return res.Count == 0 && nullIfNone ? null : [.. res];
    }

    /// <summary>Adds to res the points where this segment meets the infinite line through a and b.</summary>
    public readonly void GetIntersections(Point2 a, Point2 b, List<Point2> res)
    {
        var raw = new List<Point2>();
        if (IsCurved) LineXCircle(a, b, mCenter, Radius, raw); else LineXLine(mA, mB, a, b, raw);
        foreach (var p in raw)
            if (LieInside(GetLie(p), p, GeoTol.Eps)) res.Add(p);
    }

    /// <summary>For trimming at lie: the lies of the nearest crossings with the plines before and after it
    /// (0 and 1 when there are none).</summary>
    public readonly double[] GetTrimLies(double lie, IEnumerable<Pline> plines)
    {
        double lo = 0, hi = 1;
        foreach (var pl in plines)
            foreach (var s in pl.Segs)
            {
                if (s.EQ(this)) continue;
                foreach (var p in GetIntersections(s))
                {
                    double l = GetLie(p);
                    if (l < lie && l > lo) lo = l;
                    if (l > lie && l < hi) hi = l;
                }
            }
        return [lo, hi];
    }

    static void LineXLine(Point2 a, Point2 b, Point2 c, Point2 d, List<Point2> res)
    {
        if (Flux.Geo.LineXLine(a, b, c, d, out Point2 p)) res.Add(p);
    }

    static void LineXCircle(Point2 a, Point2 b, Point2 cen, double r, List<Point2> res)
    {
        var foot = cen.SnapToLine(a, b);
        double d = foot.DistTo(cen);
        if (d > r + GeoTol.Eps) return;
        if (Math.Abs(d - r) <= GeoTol.Eps) { res.Add(foot); return; }
        double h = Math.Sqrt(r * r - d * d);
        var u = (b - a).Normalized();
        res.Add(foot + u * h);
        res.Add(foot - u * h);
    }

    static void CircleXCircle(Point2 c1, double r1, Point2 c2, double r2, List<Point2> res)
    {
        if (Flux.Geo.CircleXCircle(c1, r1, c2, r2, out Point2[] pts)) res.AddRange(pts);
    }

    public override readonly string ToString()
        => IsCurved ? $"Arc {A} -> {B} c{Center} {(IsCCW ? "ccw" : "cw")}" : $"Line {A} -> {B}";
}
