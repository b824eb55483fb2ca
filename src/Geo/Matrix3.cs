namespace Geo3D;

/// <summary>
/// An affine 3D transform (a 4x4 matrix whose last column is 0,0,0,1). Points are row vectors:
/// p' = p * M, so A * B applies A first, then B.
/// </summary>
public sealed class Matrix3
{
    public readonly double M11, M12, M13, M21, M22, M23, M31, M32, M33, DX, DY, DZ;

    public Matrix3(double m11, double m12, double m13, double m21, double m22, double m23,
                   double m31, double m32, double m33, double dx, double dy, double dz)
    {
        M11 = m11; M12 = m12; M13 = m13; M21 = m21; M22 = m22; M23 = m23;
        M31 = m31; M32 = m32; M33 = m33; DX = dx; DY = dy; DZ = dz;
    }

    /// <summary>From the 16 elements of a 4x4 row-vector matrix; the last column must be 0,0,0,1.</summary>
    public Matrix3(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24,
                   double m31, double m32, double m33, double m34, double m41, double m42, double m43, double m44)
        : this(m11, m12, m13, m21, m22, m23, m31, m32, m33, m41, m42, m43)
    {
        if (m14 != 0 || m24 != 0 || m34 != 0 || m44 != 1)
            throw new ArgumentException("Matrix3 holds affine transforms only (last column 0,0,0,1)");
    }

    public static readonly Matrix3 Identity = new(1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0);

    /// <summary>A pure translation by v.</summary>
    public static Matrix3 Translation(Vector3 v) => new(1, 0, 0, 0, 1, 0, 0, 0, 1, v.X, v.Y, v.Z);

    /// <summary>Rotation about a coordinate axis through the origin (radians, right-handed).</summary>
    public static Matrix3 Rotation(EAxis axis, double angle)
    {
        double c = Math.Cos(angle), s = Math.Sin(angle);
        return axis switch {
            EAxis.X => new(1, 0, 0, 0, c, s, 0, -s, c, 0, 0, 0),
            EAxis.Y => new(c, 0, -s, 0, 1, 0, s, 0, c, 0, 0, 0),
            EAxis.Z or EAxis.ABS_Z => new(c, s, 0, -s, c, 0, 0, 0, 1, 0, 0, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(axis)),
        };
    }

    /// <summary>Rotation about an axis through the origin (radians, right-handed about the axis direction).</summary>
    public static Matrix3 Rotation(Vector3 axis, double angle)
    {
        Vector3 u = axis.Normalized();
        if (u.IsZero) throw new ArgumentException("Rotation axis has zero length");
        double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
        double x = u.X, y = u.Y, z = u.Z;
        // Row i is the image of basis vector i (Rodrigues' formula)
        return new(t * x * x + c,     t * x * y + s * z, t * x * z - s * y,
                   t * x * y - s * z, t * y * y + c,     t * y * z + s * x,
                   t * x * z + s * y, t * y * z - s * x, t * z * z + c,
                   0, 0, 0);
    }

    /// <summary>Rotation about the axis through org with the given direction.</summary>
    public static Matrix3 Rotation(Point3 org, Vector3 axis, double angle)
        => Translation(Point3.Zero - org) * Rotation(axis, angle) * Translation(org - Point3.Zero);

    /// <summary>Rotation about the axis from a to b (right-handed about a→b).</summary>
    public static Matrix3 Rotation(Point3 a, Point3 b, double angle) => Rotation(a, b - a, angle);

    /// <summary>Translation taking point a to point b.</summary>
    public static Matrix3 Between(Point3 a, Point3 b) => Translation(b - a);

    /// <summary>The move taking frame a onto frame b (a * Between(a, b) is b).</summary>
    public static Matrix3 Between(CoordSystem a, CoordSystem b) => To(ref a).GetInverse() * To(ref b);

    /// <summary>Maps coordinates local to cs into the coordinates cs is expressed in.</summary>
    public static Matrix3 To(CoordSystem cs) => To(ref cs);

    /// <inheritdoc cref="To(CoordSystem)"/>
    public static Matrix3 To(ref CoordSystem cs)
        => new(cs.VecX.X, cs.VecX.Y, cs.VecX.Z, cs.VecY.X, cs.VecY.Y, cs.VecY.Z,
               cs.VecZ.X, cs.VecZ.Y, cs.VecZ.Z, cs.Org.X, cs.Org.Y, cs.Org.Z);

    /// <summary>The matrix to a coordinate system and its inverse (from world into cs-local coordinates).</summary>
    public static void ToAndFrom(CoordSystem cs, out Matrix3 to, out Matrix3 from)
    {
        to = To(ref cs);
        from = to.GetInverse();
    }

    /// <summary>True if this is the identity transform (to 1e-12).</summary>
    public bool IsIdentity
    {
        get {
            const double e = 1e-12;
            return Math.Abs(M11 - 1) < e && Math.Abs(M22 - 1) < e && Math.Abs(M33 - 1) < e
                && Math.Abs(M12) < e && Math.Abs(M13) < e && Math.Abs(M21) < e && Math.Abs(M23) < e
                && Math.Abs(M31) < e && Math.Abs(M32) < e && Math.Abs(DX) < e && Math.Abs(DY) < e && Math.Abs(DZ) < e;
        }
    }

    /// <summary>The world frame moved by this matrix (so To(cs).ToCS() gives cs back).</summary>
    public CoordSystem ToCS() => CoordSystem.World * this;

    /// <summary>Where the matrix takes the origin (its translation).</summary>
    public Point3 Org => new(DX, DY, DZ);

    /// <summary>Transforms every point of the list in place.</summary>
    public void Transform(IList<Point3> pts)
    {
        for (int i = 0; i < pts.Count; i++) pts[i] = Apply(pts[i]);
    }

    /// <summary>Transforms a point.</summary>
    internal Point3 Apply(Point3 p)
        => new(p.X * M11 + p.Y * M21 + p.Z * M31 + DX,
               p.X * M12 + p.Y * M22 + p.Z * M32 + DY,
               p.X * M13 + p.Y * M23 + p.Z * M33 + DZ);

    /// <summary>Transforms a vector (translation ignored).</summary>
    internal Vector3 Apply(Vector3 v)
        => new(v.X * M11 + v.Y * M21 + v.Z * M31,
               v.X * M12 + v.Y * M22 + v.Z * M32,
               v.X * M13 + v.Y * M23 + v.Z * M33);

    /// <summary>Transforms a point and drops Z (use with a 'from' matrix to get plane coordinates).</summary>
    public Point2 Flatten(Point3 p) => (Point2)Apply(p);

    /// <summary>Determinant of the 3x3 part.</summary>
    double Determinant
        => M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31);

    /// <summary>The linear scale of the transform: the cube root of its determinant's size (1 for a pure rotation).</summary>
    public double ScaleFactor => Math.Cbrt(Math.Abs(Determinant));

    /// <summary>The inverse transform; throws if the matrix is singular.</summary>
    public Matrix3 GetInverse()
    {
        double det = Determinant;
        if (Math.Abs(det) < 1e-15) throw new InvalidOperationException("Matrix3 is singular");
        double f = 1 / det;
        double a11 = (M22 * M33 - M23 * M32) * f, a12 = (M13 * M32 - M12 * M33) * f, a13 = (M12 * M23 - M13 * M22) * f;
        double a21 = (M23 * M31 - M21 * M33) * f, a22 = (M11 * M33 - M13 * M31) * f, a23 = (M13 * M21 - M11 * M23) * f;
        double a31 = (M21 * M32 - M22 * M31) * f, a32 = (M12 * M31 - M11 * M32) * f, a33 = (M11 * M22 - M12 * M21) * f;
        return new(a11, a12, a13, a21, a22, a23, a31, a32, a33,
                   -(DX * a11 + DY * a21 + DZ * a31),
                   -(DX * a12 + DY * a22 + DZ * a32),
                   -(DX * a13 + DY * a23 + DZ * a33));
    }

    /// <summary>The XY part of this transform (what it does to Z is dropped).</summary>
    public static explicit operator Matrix2(Matrix3 m) => new(m.M11, m.M12, m.M21, m.M22, m.DX, m.DY);

    /// <summary>A plane point (x, y, 0) transformed into 3D.</summary>
    public static Point3 operator *(Point2 p, Matrix3 m) => m.Apply(new Point3(p.X, p.Y, 0));

    /// <summary>A plane vector (x, y, 0) transformed into 3D (translation ignored).</summary>
    public static Vector3 operator *(Vector2 v, Matrix3 m) => m.Apply(new Vector3(v.X, v.Y, 0));

    /// <summary>Composition: a then b.</summary>
    public static Matrix3 operator *(Matrix3 a, Matrix3 b)
        => new(a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31,
               a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32,
               a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
               a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31,
               a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32,
               a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
               a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31,
               a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32,
               a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33,
               a.DX * b.M11 + a.DY * b.M21 + a.DZ * b.M31 + b.DX,
               a.DX * b.M12 + a.DY * b.M22 + a.DZ * b.M32 + b.DY,
               a.DX * b.M13 + a.DY * b.M23 + a.DZ * b.M33 + b.DZ);

    public override string ToString()
        => $"[{M11:0.###} {M12:0.###} {M13:0.###}; {M21:0.###} {M22:0.###} {M23:0.###}; {M31:0.###} {M32:0.###} {M33:0.###}; {DX:0.###} {DY:0.###} {DZ:0.###}]";
}
