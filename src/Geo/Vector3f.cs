/*
 * Stores a 3D vector as three floats narrowed from doubles, and works out its Length in double
 * precision.
 */
namespace Geo3D;

/// <summary>A compact single-precision 3D vector.</summary>
public struct Vector3f
{
    public float X, Y, Z;

    public Vector3f(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }

    public static readonly Vector3f Zero = new(0, 0, 0);

    /// <summary>Rounded to single precision.</summary>
    public static explicit operator Vector3f(Vector3 v) => new(v.X, v.Y, v.Z);

    /// <summary>
    /// Widens each float before squaring, so the sum keeps double precision.
    /// </summary>
    public readonly double Length => Math.Sqrt((double)X * X + (double)Y * Y + (double)Z * Z);

    public override readonly string ToString() => $"<{X:0.###},{Y:0.###},{Z:0.###}>";
}
