namespace Flux;

/// <summary>The circle fitted to a round trim contour (a hole or a boss): its frame (origin the centre, Z the normal of
/// its plane) and Args = [radius].</summary>
public class FrustumDesc
{
    /// <summary>The fit of the closed loop of points (Newell normal, centroid, mean radius)</summary>
    public FrustumDesc(IReadOnlyList<Point3> pts)
    {
        var n = Vector3.Zero;
        double cx = 0, cy = 0, cz = 0;
        for (int i = 0; i < pts.Count; i++)
        {
            Point3 a = pts[i], b = pts[(i + 1) % pts.Count];
            n += new Vector3((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            cx += a.X; cy += a.Y; cz += a.Z;
        }
        var org = new Point3(cx / pts.Count, cy / pts.Count, cz / pts.Count);
        var z = n.IsZero ? Vector3.ZAxis : n.Normalized();
        var x = (pts[0] - org) - z * (pts[0] - org).Dot(z);
        if (x.IsZero) x = Math.Abs(z.X) < 0.9 ? Vector3.XAxis * z * z : Vector3.YAxis * z * z;
        mCS = new CoordSystem(org, x.Normalized(), z * x.Normalized());
        Args = [pts.Average(p => { var v = p - org; return (v - z * v.Dot(z)).Length; })];
    }

    /// <summary>[radius]</summary>
    public double[] Args { get; }

    /// <summary>The circle's frame placed by xfm</summary>
    public CoordSystem GetCS(Matrix3 xfm) => mCS * xfm;

    readonly CoordSystem mCS;
}
