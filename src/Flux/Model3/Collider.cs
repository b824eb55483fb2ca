namespace Flux;

/// <summary>A triangle mesh that can be tested for touching another one (shown in a model as an entity).</summary>
public class Collider : Entity3
{
    public Collider(Mesh3 mesh)
    {
        mMesh = mesh;
        Bound = new Bound3(mesh.Pts);
    }

    public override Bound3 Bound { get; }

    public Mesh3 ToMesh() => mMesh;

    public override IEnumerable<Mesh3> EnumMeshes() { yield return mMesh; }

    /// <summary>True if the two meshes cross (some triangle edge of one passes through a triangle of the other);
    /// with <paramref name="boundsOnly"/>, true as soon as their bounds overlap.</summary>
    public static bool Crash(Collider a, Collider b, bool boundsOnly)
    {
        if (!Overlap(a.Bound, b.Bound)) return false;
        return boundsOnly || EdgesHit(a.mMesh, b.mMesh) || EdgesHit(b.mMesh, a.mMesh);
    }

    static bool Overlap(Bound3 a, Bound3 b)
        => !a.IsEmpty && !b.IsEmpty && a.XMin <= b.XMax && b.XMin <= a.XMax && a.YMin <= b.YMax && b.YMin <= a.YMax && a.ZMin <= b.ZMax && b.ZMin <= a.ZMax;

    static bool EdgesHit(Mesh3 m, Mesh3 other)
    {
        var tris = Enumerable.Range(0, other.Tris.Count / 3).Select(i => (other.Pts[other.Tris[3 * i]], other.Pts[other.Tris[3 * i + 1]], other.Pts[other.Tris[3 * i + 2]])).ToList();
        for (int i = 0; i + 2 < m.Tris.Count; i += 3)
            for (int e = 0; e < 3; e++)
            {
                Point3 p = m.Pts[m.Tris[i + e]], q = m.Pts[m.Tris[i + (e + 1) % 3]];
                foreach (var t in tris)
                    if (SegHitsTri(p, q, t.Item1, t.Item2, t.Item3)) return true;
            }
        return false;
    }

    readonly Mesh3 mMesh;

    /// <summary>Möller–Trumbore for the segment p..q.</summary>
    internal static bool SegHitsTri(Point3 p, Point3 q, Point3 a, Point3 b, Point3 c)
    {
        Vector3 d = q - p, e1 = b - a, e2 = c - a, h = d * e2;
        double det = e1.Dot(h);
        if (Math.Abs(det) < 1e-12) return false;
        var s = p - a;
        double u = s.Dot(h) / det;
        if (u < 0 || u > 1) return false;
        var qv = s * e1;
        double v = d.Dot(qv) / det;
        if (v < 0 || u + v > 1) return false;
        double t = e2.Dot(qv) / det;
        return t >= 0 && t <= 1;
    }
}
