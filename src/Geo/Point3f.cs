/*
 * Stores a 3D point as three floats, narrowing doubles in its constructor, and can be built from
 * Point3 or moved by a Vector3f.
 */
namespace Geo3D;

/// <summary>A compact single-precision 3D point.</summary>
public struct Point3f
{
    public float X, Y, Z;

    public Point3f(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }

    public static explicit operator Point3f(Point3 p) => new(p.X, p.Y, p.Z);

    public static Point3f operator +(Point3f p, Vector3f v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

    public override readonly string ToString() => $"({X:0.###},{Y:0.###},{Z:0.###})";
}
