namespace Geo3D;

/// <summary>A circular arc in 3D: centre, radius, plane normal, start point and CCW sweep about the normal.</summary>
public class Arc3
{
    readonly Vector3 mNormal, mU, mV;
    readonly double mSweep;

    /// <summary>
    /// Arc from a to b through p and q (which lie on the arc in that order). The circle comes from a, p, q, so
    /// b may equal a for a full circle.
    /// </summary>
    public Arc3(Point3 a, Point3 p, Point3 q, Point3 b)
    {
        Center = Circumcenter(a, p, q);
        Radius = Center.DistTo(a);
        mNormal = ((p - a) * (q - p)).Normalized();
        mU = (a - Center).Normalized();
        mV = mNormal * mU;
        mSweep = AngleOf(b);
        if (mSweep < 1e-9) mSweep = 2 * Math.PI;
    }

    public Point3 Center { get; }
    public double Radius { get; }

    /// <summary>Points along the arc, start and end included, at most 5 degrees apart.</summary>
    public Point3[] Discretize()
    {
        int n = Math.Max(1, (int)Math.Ceiling(mSweep / (5 * Math.PI / 180) - 1e-9));
        var pts = new Point3[n + 1];
        for (int i = 0; i <= n; i++) {
            double t = mSweep * i / n;
            pts[i] = Center + (mU * Math.Cos(t) + mV * Math.Sin(t)) * Radius;
        }
        return pts;
    }

    // Angle of pt about the normal from the start, 0..2PI
    double AngleOf(Point3 pt)
    {
        Vector3 d = pt - Center;
        double ang = Math.Atan2(d.Dot(mV), d.Dot(mU));
        return ang < 0 ? ang + 2 * Math.PI : ang;
    }

    /// <summary>Centre of the circle through three points; throws if they are collinear.</summary>
    static Point3 Circumcenter(Point3 a, Point3 b, Point3 c)
    {
        Vector3 u = b - a, v = c - a, w = u * v;
        double w2 = w.Dot(w);
        if (w2 < 1e-18) throw new ArgumentException("Arc3 points are collinear");
        return a + (w * u * v.Dot(v) + v * w * u.Dot(u)) / (2 * w2);
    }
}
