namespace Geo3D;

/// <summary>A direction and length in 3D space.</summary>
public struct Vector3
{
    public double X, Y, Z;

    public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }

    public static readonly Vector3 Zero  = new(0, 0, 0);
    public static readonly Vector3 XAxis = new(1, 0, 0);
    public static readonly Vector3 YAxis = new(0, 1, 0);
    public static readonly Vector3 ZAxis = new(0, 0, 1);

    /// <summary>Length of the vector.</summary>
    public readonly double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

    /// <summary>True if every component is within 1e-6 of zero.</summary>
    public readonly bool IsZero => Length < 1e-6;

    /// <summary>This vector scaled to length 1 (a zero vector stays zero).</summary>
    public readonly Vector3 Normalized()
    {
        double len = Length;
        return len < 1e-12 ? Zero : new Vector3(X / len, Y / len, Z / len);
    }

    /// <summary>Dot product.</summary>
    public readonly double Dot(Vector3 b) => X * b.X + Y * b.Y + Z * b.Z;

    /// <summary>Cosine of the angle to another vector.</summary>
    public readonly double CosineTo(Vector3 b)
    {
        double l = Length * b.Length;
        return l < 1e-18 ? 1 : Math.Clamp(Dot(b) / l, -1, 1);
    }

    /// <summary>Cosine of the angle to b when both are unit vectors (just the dot product).</summary>
    public readonly double CosineToAlreadyNormalized(Vector3 b) => Dot(b);

    /// <summary>"x,y,z" with the components rounded to the given decimals.</summary>
    public readonly string ToS(int decimals = 3) => Format(X, Y, Z, decimals);

    internal static string Format(double x, double y, double z, int decimals)
    {
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        return string.Join(",", Math.Round(x, decimals).ToString(ci), Math.Round(y, decimals).ToString(ci), Math.Round(z, decimals).ToString(ci));
    }

    /// <summary>Angle to another vector, 0..PI.</summary>
    public readonly double AngleTo(Vector3 b)
    {
        double l = Length * b.Length;
        if (l < 1e-18) return 0;
        return Math.Atan2((this * b).Length, Dot(b));
    }

    /// <summary>True if the two vectors point into opposite half-spaces.</summary>
    public readonly bool Opposing(Vector3 b) => Dot(b) < 0;

    /// <summary>This vector rotated about a coordinate axis by the given angle (radians, right-handed).</summary>
    public readonly Vector3 Rotate(EAxis axis, double angle) => this * Matrix3.Rotation(axis, angle);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 a) => new(-a.X, -a.Y, -a.Z);
    public static Vector3 operator *(Vector3 a, double f) => new(a.X * f, a.Y * f, a.Z * f);
    public static Vector3 operator *(double f, Vector3 a) => new(a.X * f, a.Y * f, a.Z * f);
    public static Vector3 operator /(Vector3 a, double f) => new(a.X / f, a.Y / f, a.Z / f);

    /// <summary>Cross product.</summary>
    public static Vector3 operator *(Vector3 a, Vector3 b)
        => new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    /// <summary>The vector transformed by the rotation/scale part of a matrix (no translation).</summary>
    public static Vector3 operator *(Vector3 v, Matrix3 m) => m.Apply(v);

    public static explicit operator Point3(Vector3 v) => new(v.X, v.Y, v.Z);

    /// <summary>A plane vector with Z = 0.</summary>
    public static explicit operator Vector3(Vector2 v) => new(v.X, v.Y, 0);

    public override readonly string ToString() => $"<{X:0.###},{Y:0.###},{Z:0.###}>";
}
