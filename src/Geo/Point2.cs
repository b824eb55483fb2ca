using Flux;

namespace Geo;

/// <summary>A position in the plane.</summary>
public partial struct Point2 : IEquatable<Point2>
{
    public double X, Y;

    public Point2(double x, double y) { X = x; Y = y; }

    /// <summary>From text "x, y" (as written by <see cref="ToString"/>, brackets optional).</summary>
    public Point2(string text)
    {
        var f = text.Trim().Trim('(', ')').Split([',', ' ', ';'], StringSplitOptions.RemoveEmptyEntries);
        X = double.Parse(f[0], System.Globalization.CultureInfo.InvariantCulture);
        Y = double.Parse(f[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    public static readonly Point2 Zero = new(0, 0);

    /// <summary>The 'no point' value (both coordinates NaN).</summary>
    public static readonly Point2 Nil = new(double.NaN, double.NaN);

    /// <summary>True for <see cref="Nil"/>.</summary>
    public readonly bool IsNil => double.IsNaN(X) || double.IsNaN(Y);

    public readonly double DistTo(Point2 b) => Math.Sqrt(DistToSq(b));
    public readonly double DistToSq(Point2 b) { double dx = b.X - X, dy = b.Y - Y; return dx * dx + dy * dy; }

    /// <summary>Angle of the direction from this point to b (radians, -pi..pi).</summary>
    public readonly double AngleTo(Point2 b) => Math.Atan2(b.Y - Y, b.X - X);

    /// <summary>The point at distance r from this one in the direction of angle ang.</summary>
    public readonly Point2 RadialMove(double r, double ang) => new(X + r * Math.Cos(ang), Y + r * Math.Sin(ang));

    public readonly Point2 Move(double dx, double dy) => new(X + dx, Y + dy);
    public readonly Point2 MoveX(double dx) => new(X + dx, Y);
    public readonly Point2 MoveY(double dy) => new(X, Y + dy);
    public readonly Point2 WithX(double x) => new(x, Y);
    public readonly Point2 WithY(double y) => new(X, y);

    /// <summary>Mirror image across the Y axis (x becomes -x).</summary>
    public readonly Point2 HMirror() => new(-X, Y);

    public readonly Point2 Midpoint(Point2 b) => new((X + b.X) / 2, (Y + b.Y) / 2);

    /// <summary>Rotated about the origin by ang (radians, counter-clockwise).</summary>
    public readonly Point2 Rotate(double ang) => Rotate(Zero, ang);

    /// <summary>Rotated about center by ang (radians, counter-clockwise).</summary>
    public readonly Point2 Rotate(Point2 center, double ang)
    {
        double c = Math.Cos(ang), s = Math.Sin(ang), dx = X - center.X, dy = Y - center.Y;
        return new(center.X + dx * c - dy * s, center.Y + dx * s + dy * c);
    }

    /// <summary>Rotated about the origin by the angle whose sine and cosine are given.</summary>
    public readonly Point2 Rotate(double sin, double cos) => new(X * cos - Y * sin, X * sin + Y * cos);

    /// <summary>Coordinates rounded to the given decimals.</summary>
    public readonly Point2 Round(int decimals) => new(Math.Round(X, decimals), Math.Round(Y, decimals));

    public readonly string ToS(int decimals = 3) => $"{X.ToS(decimals)}, {Y.ToS(decimals)}";

    public readonly bool EQ(Point2 b, double eps = GeoTol.Eps) => Math.Abs(X - b.X) <= eps && Math.Abs(Y - b.Y) <= eps;

    /// <summary>The point at distance dist from a, going towards b (negative goes backwards).</summary>
    public static Point2 Along(Point2 a, Point2 b, double dist)
    {
        double len = a.DistTo(b);
        return len < 1e-300 ? a : new(a.X + (b.X - a.X) * dist / len, a.Y + (b.Y - a.Y) * dist / len);
    }

    /// <summary>Which side of the directed line a-b this point is on: 1 left, -1 right, 0 on the line.</summary>
    public readonly int Side(Point2 a, Point2 b)
    {
        double cross = (b.X - a.X) * (Y - a.Y) - (b.Y - a.Y) * (X - a.X);
        double tol = GeoTol.Eps * Math.Max(1, a.DistTo(b));
        return cross > tol ? 1 : cross < -tol ? -1 : 0;
    }

    /// <summary>True if this point is strictly left of the directed line a-b.</summary>
    public readonly bool LeftOf(Point2 a, Point2 b) => Side(a, b) > 0;

    /// <summary>Foot of the perpendicular from this point to the infinite line through a and b.</summary>
    public readonly Point2 SnapToLine(Point2 a, Point2 b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
        if (len2 < 1e-300) return a;
        double t = ((X - a.X) * dx + (Y - a.Y) * dy) / len2;
        return new(a.X + t * dx, a.Y + t * dy);
    }

    /// <summary>Closest point to this one on the segment a-b.</summary>
    public readonly Point2 SnapToLineSeg(Point2 a, Point2 b)
    {
        double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
        if (len2 < 1e-300) return a;
        double t = Math.Clamp(((X - a.X) * dx + (Y - a.Y) * dy) / len2, 0, 1);
        return new(a.X + t * dx, a.Y + t * dy);
    }

    /// <summary>Closest point to this one on the circle (center, r).</summary>
    public readonly Point2 SnapToCircle(Point2 center, double r)
        => center.EQ(this, 1e-12) ? center.RadialMove(r, 0) : center.RadialMove(r, center.AngleTo(this));

    public readonly double DistToLine(Point2 a, Point2 b) => DistTo(SnapToLine(a, b));
    public readonly double DistToLineSq(Point2 a, Point2 b) => DistToSq(SnapToLine(a, b));
    /// <summary>Distance to the circle (center, r).</summary>
    public readonly double DistToCircle(Point2 center, double r) => Math.Abs(DistTo(center) - r);

    /// <summary>Lie of this point's projection on the line a-b (0 at a, 1 at b).</summary>
    public readonly double LieOn(Point2 a, Point2 b) => new Segment(a, b).GetLie(this);

    public readonly double DistToLineSeg(Point2 a, Point2 b) => DistTo(SnapToLineSeg(a, b));

    public static explicit operator Point2(Vector2 v) => new(v.X, v.Y);
    public static explicit operator Vector2(Point2 p) => new(p.X, p.Y);
    public static Vector2 operator -(Point2 a, Point2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Point2 operator +(Point2 p, Vector2 v) => new(p.X + v.X, p.Y + v.Y);
    public static Point2 operator -(Point2 p, Vector2 v) => new(p.X - v.X, p.Y - v.Y);
    public static Point2 operator *(Point2 p, double f) => new(p.X * f, p.Y * f);
    public static Point2 operator *(Point2 p, Matrix2 m) => m == null ? p : m.Apply(p);
    public static bool operator ==(Point2 a, Point2 b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Point2 a, Point2 b) => !(a == b);

    public readonly bool Equals(Point2 b) => this == b;
    public override readonly bool Equals(object obj) => obj is Point2 p && this == p;
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
    public override readonly string ToString() => IsNil ? "Nil" : $"({ToS()})";
}
