using Flux;

namespace Geo;

/// <summary>An affine transform of the plane, applied to row vectors: p' = p * M, so A * B applies A first, then B.
/// x' = x*M11 + y*M21 + DX, y' = x*M12 + y*M22 + DY.</summary>
public partial class Matrix2
{
    public readonly double M11, M12, M21, M22, DX, DY;

    public Matrix2(double m11, double m12, double m21, double m22, double dx, double dy)
    {
        M11 = m11; M12 = m12; M21 = m21; M22 = m22; DX = dx; DY = dy;
    }

    public static Matrix2 Identity => new(1, 0, 0, 1, 0, 0);

    /// <summary>Mirror left-right (x becomes -x).</summary>
    public static Matrix2 HMirror => new(-1, 0, 0, 1, 0, 0);

    /// <summary>Mirror top-bottom (y becomes -y).</summary>
    public static Matrix2 VMirror => new(1, 0, 0, -1, 0, 0);

    public bool IsIdentity => M11 == 1 && M12 == 0 && M21 == 0 && M22 == 1 && DX == 0 && DY == 0;
    public double Determinant => M11 * M22 - M12 * M21;

    public static Matrix2 Translation(double dx, double dy) => new(1, 0, 0, 1, dx, dy);
    public static Matrix2 Translation(Vector2 v) => Translation(v.X, v.Y);
    public static Matrix2 Translation(Point2 p) => Translation(p.X, p.Y);

    /// <summary>Rotation about the origin by ang (radians, counter-clockwise).</summary>
    public static Matrix2 Rotation(double ang)
    {
        double c = Math.Cos(ang), s = Math.Sin(ang);
        return new(c, s, -s, c, 0, 0);
    }

    /// <summary>Rotation about center by ang (radians, counter-clockwise).</summary>
    public static Matrix2 Rotation(Point2 center, double ang)
        => Translation(-center.X, -center.Y) * Rotation(ang) * Translation(center.X, center.Y);

    public static Matrix2 Scaling(double f) => new(f, 0, 0, f, 0, 0);
    public static Matrix2 Scaling(Point2 center, double fx, double fy)
        => new(fx, 0, 0, fy, center.X * (1 - fx), center.Y * (1 - fy));

    /// <summary>Reflection across the line through a and b.</summary>
    public static Matrix2 Mirror(Point2 a, Point2 b)
    {
        double t = 2 * a.AngleTo(b), c = Math.Cos(t), s = Math.Sin(t);
        var r = new Matrix2(c, s, s, -c, 0, 0);
        return Translation(-a.X, -a.Y) * r * Translation(a.X, a.Y);
    }

    /// <summary>The transform that maps bound 'from' onto bound 'to'; if uniform, with one scale for both axes,
    /// centred in 'to'.</summary>
    public static Matrix2 Map(Bound2 from, Bound2 to, bool uniform)
    {
        double fx = from.Width > 0 ? to.Width / from.Width : 1, fy = from.Height > 0 ? to.Height / from.Height : 1;
        if (uniform) fx = fy = Math.Min(fx, fy);
        var cf = from.Midpoint; var ct = to.Midpoint;
        return Translation(-cf.X, -cf.Y) * new Matrix2(fx, 0, 0, fy, 0, 0) * Translation(ct.X, ct.Y);
    }

    /// <summary>The transform that undoes this one (null if it is singular).</summary>
    public Matrix2 GetInverse()
    {
        double det = Determinant;
        if (Math.Abs(det) < 1e-300) return null;
        double i11 = M22 / det, i12 = -M12 / det, i21 = -M21 / det, i22 = M11 / det;
        return new(i11, i12, i21, i22, -(DX * i11 + DY * i21), -(DX * i12 + DY * i22));
    }

    public Point2 Apply(Point2 p) => new(p.X * M11 + p.Y * M21 + DX, p.X * M12 + p.Y * M22 + DY);
    public Vector2 ApplyVec(Vector2 v) => new(v.X * M11 + v.Y * M21, v.X * M12 + v.Y * M22);

    public static Matrix2 operator *(Matrix2 a, Matrix2 b)
    {
        if (a == null) return b;
        if (b == null) return a;
        return new(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                   a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                   a.DX * b.M11 + a.DY * b.M21 + b.DX, a.DX * b.M12 + a.DY * b.M22 + b.DY);
    }

    public override string ToString() => $"[{M11.ToS()} {M12.ToS()} | {M21.ToS()} {M22.ToS()} | {DX.ToS()} {DY.ToS()}]";
}
