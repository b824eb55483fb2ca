namespace Geo3D;

/// <summary>A position in 3D space.</summary>
public struct Point3
{
    public double X, Y, Z;

    public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }

    public static readonly Point3 Zero = new(0, 0, 0);

    /// <summary>The 'no point' value (all NaN).</summary>
    public static readonly Point3 Nil = new(double.NaN, double.NaN, double.NaN);

    /// <summary>True for <see cref="Nil"/>.</summary>
    public readonly bool IsNil => double.IsNaN(X);

    /// <summary>Distance to another point.</summary>
    public readonly double DistTo(Point3 b) => (b - this).Length;

    /// <summary>Point halfway to another point.</summary>
    public readonly Point3 Midpoint(Point3 b) => new((X + b.X) / 2, (Y + b.Y) / 2, (Z + b.Z) / 2);

    /// <summary>True if within eps of b in every coordinate.</summary>
    public readonly bool EQ(Point3 b, double eps = 1e-6)
        => Math.Abs(X - b.X) <= eps && Math.Abs(Y - b.Y) <= eps && Math.Abs(Z - b.Z) <= eps;

    /// <summary>Point at fraction t of the way from this point to b (t may lie outside 0..1).</summary>
    public readonly Point3 Along(double t, Point3 b) => this + (b - this) * t;

    /// <summary>This point moved by (dx, dy, dz).</summary>
    public readonly Point3 Move(double dx, double dy = 0, double dz = 0) => new(X + dx, Y + dy, Z + dz);

    public readonly Point3 WithX(double x) => new(x, Y, Z);
    public readonly Point3 WithY(double y) => new(X, y, Z);
    public readonly Point3 WithZ(double z) => new(X, Y, z);

    /// <summary>Coordinates rounded to the given number of decimals.</summary>
    public readonly Point3 Round(int decimals) => new(Math.Round(X, decimals), Math.Round(Y, decimals), Math.Round(Z, decimals));

    /// <summary>The nearest point inside (or on) a box.</summary>
    public readonly Point3 Clamp(Bound3 b)
        => new(Math.Clamp(X, b.XMin, b.XMax), Math.Clamp(Y, b.YMin, b.YMax), Math.Clamp(Z, b.ZMin, b.ZMax));

    /// <summary>"x,y,z" with the coordinates rounded to the given decimals.</summary>
    public readonly string ToS(int decimals = 3) => Vector3.Format(X, Y, Z, decimals);

    /// <summary>Projection of this point onto a plane.</summary>
    public readonly Point3 SnapToPlane(PlaneDef plane) => plane.Snap(this);

    public static Point3 operator +(Point3 p, Vector3 v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Point3 operator -(Point3 p, Vector3 v) => new(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
    public static Vector3 operator -(Point3 a, Point3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    /// <summary>Coordinates scaled about the origin.</summary>
    public static Point3 operator *(Point3 p, double f) => new(p.X * f, p.Y * f, p.Z * f);

    /// <summary>The point transformed by a matrix.</summary>
    public static Point3 operator *(Point3 p, Matrix3 m) => m.Apply(p);

    public static explicit operator Vector3(Point3 p) => new(p.X, p.Y, p.Z);

    /// <summary>A plane point at Z = 0.</summary>
    public static explicit operator Point3(Point2 p) => new(p.X, p.Y, 0);

    /// <summary>Drops Z.</summary>
    public static explicit operator Point2(Point3 p) => new(p.X, p.Y);

    public override readonly string ToString() => $"({X:0.###},{Y:0.###},{Z:0.###})";
}
