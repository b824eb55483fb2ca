/*
 * Represents a plane displacement in double precision, with arithmetic, rotation, dot products and
 * an optional matrix transform. Equality compares each component exactly, while IsZero uses the
 * GeoTol.Eps length tolerance.
 */
using Flux;

namespace Geo;

/// <summary>A displacement in the plane.</summary>
public partial struct Vector2 : IEquatable<Vector2>
{
    public double X, Y;

    public Vector2(double x, double y) { X = x; Y = y; }

    public static readonly Vector2 Zero = new(0, 0);
    public static readonly Vector2 XAxis = new(1, 0);

    /// <summary>Unit vector at angle ang (radians).</summary>
    public static Vector2 UnitVec(double ang) => new(Math.Cos(ang), Math.Sin(ang));

    public readonly double Length => Math.Sqrt(X * X + Y * Y);
    /// <summary>
    /// Tests the length against GeoTol.Eps, so a tiny nonzero vector counts as zero here even
    /// though == still tells it apart from Zero.
    /// </summary>
    public readonly bool IsZero => Length < GeoTol.Eps;

    /// <summary>Angle of this vector (radians, -pi..pi).</summary>
    public readonly double Slope => Math.Atan2(Y, X);

    /// <summary>
    /// A vector shorter than 1e-300 is returned unchanged instead of divided, so a zero vector
    /// stays zero rather than becoming NaN.
    /// </summary>
    public readonly Vector2 Normalized() { double l = Length; return l < 1e-300 ? this : new(X / l, Y / l); }
    /// <summary>
    /// Rotates counter-clockwise by ang radians; for example (1,0) rotated by pi/2 gives (1*cos -
    /// 0, 1*sin + 0), about (0,1).
    /// </summary>
    public readonly Vector2 Rotated(double ang)
    {
        double c = Math.Cos(ang), s = Math.Sin(ang);
        return new(X * c - Y * s, X * s + Y * c);
    }
    public readonly double Dot(Vector2 b) => X * b.X + Y * b.Y;

    /// <summary>Cosine of the angle between the two vectors.</summary>
    public readonly double CosineTo(Vector2 b) { double l = Length * b.Length; return l < 1e-300 ? 1 : Dot(b) / l; }
    public readonly Vector2 WithX(double x) => new(x, Y);
    public readonly Vector2 WithY(double y) => new(X, y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator -(Vector2 a) => new(-a.X, -a.Y);
    public static Vector2 operator *(Vector2 a, double f) => new(a.X * f, a.Y * f);
    public static Vector2 operator *(double f, Vector2 a) => new(a.X * f, a.Y * f);
    public static Vector2 operator /(Vector2 a, double f) => new(a.X / f, a.Y / f);
    /// <summary>
    /// A null matrix leaves the vector as it is; otherwise ApplyVec transforms it.
    /// </summary>
    public static Vector2 operator *(Vector2 v, Matrix2 m) => m == null ? v : m.ApplyVec(v);
    /// <summary>
    /// Compares exactly, so vectors that differ only by rounding are unequal.
    /// </summary>
    public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

    public readonly bool Equals(Vector2 b) => this == b;
    public override readonly bool Equals(object obj) => obj is Vector2 v && this == v;
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
    public override readonly string ToString() => $"<{X.ToS()}, {Y.ToS()}>";
}
