/*
 * Stores a plane point as two floats and converts to and from Point2. Its matrix product is worked
 * out in double precision and then narrowed back to float.
 */
namespace Geo;

/// <summary>A point in single precision, for compact lists of way points.</summary>
public struct Point2f : IEquatable<Point2f>
{
    public float X, Y;

    public Point2f(float x, float y) { X = x; Y = y; }

    /// <summary>
    /// This narrowing cast rounds each coordinate to float, so some precision can be lost.
    /// </summary>
    public static explicit operator Point2f(Point2 p) => new((float)p.X, (float)p.Y);
    public static implicit operator Point2(Point2f p) => new(p.X, p.Y);
    /// <summary>
    /// Widens to Point2, transforms there, then casts back, so the result carries float rounding.
    /// </summary>
    public static Point2f operator *(Point2f p, Matrix2 m) => (Point2f)((Point2)p * m);

    public readonly bool Equals(Point2f b) => X == b.X && Y == b.Y;
    public override readonly bool Equals(object obj) => obj is Point2f p && Equals(p);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
}
