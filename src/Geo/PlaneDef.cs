namespace Geo3D;

/// <summary>An infinite plane: a point on it and a unit normal.</summary>
public struct PlaneDef
{
    /// <summary>A point on the plane.</summary>
    public Point3 Org;
    /// <summary>Unit normal.</summary>
    public Vector3 Normal;

    /// <summary>Plane through pt with the given normal.</summary>
    public PlaneDef(Point3 pt, Vector3 normal)
    {
        Org = pt;
        Normal = normal.Normalized();
        if (Normal.IsZero) throw new ArgumentException("PlaneDef normal has zero length");
    }

    /// <summary>Plane through three points (normal (b-a) × (c-a)).</summary>
    public PlaneDef(Point3 a, Point3 b, Point3 c) : this(a, (b - a) * (c - a)) { }

    /// <summary>Signed distance of pt from the plane (positive on the normal's side).</summary>
    readonly double SignedDist(Point3 pt) => (pt - Org).Dot(Normal);

    /// <summary>Distance of pt from the plane.</summary>
    public readonly double Dist(Point3 pt) => Math.Abs(SignedDist(pt));

    /// <summary>Projection of pt onto the plane.</summary>
    public readonly Point3 Snap(Point3 pt) => pt - Normal * SignedDist(pt);

    /// <summary>Where the infinite line through a and b meets the plane; Nil if parallel.</summary>
    public readonly Point3 Intersect(Point3 a, Point3 b)
    {
        Vector3 d = b - a;
        double den = d.Dot(Normal);
        if (Math.Abs(den) < 1e-12 * Math.Max(1, d.Length)) return Point3.Nil;
        return a + d * (-SignedDist(a) / den);
    }

    /// <summary>Line where two planes meet (direction this.Normal × other.Normal); null if parallel.</summary>
    public readonly Line3 Intersect(PlaneDef other)
    {
        Vector3 dir = Normal * other.Normal;
        double sin2 = dir.Dot(dir);
        if (sin2 < 1e-12) return null;
        double c = Normal.Dot(other.Normal);
        double h1 = ((Vector3)Org).Dot(Normal), h2 = ((Vector3)other.Org).Dot(other.Normal);
        // The point of the line nearest the origin is a combination of both normals
        double k1 = (h1 - h2 * c) / sin2, k2 = (h2 - h1 * c) / sin2;
        Point3 p = Point3.Zero + Normal * k1 + other.Normal * k2;
        return new Line3(p, p + dir.Normalized());
    }
}
