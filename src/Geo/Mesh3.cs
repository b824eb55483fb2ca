namespace Geo3D;

/// <summary>A triangle mesh: vertices and triangles given as index triples into Pts.</summary>
public class Mesh3
{
    /// <summary>Vertex positions.</summary>
    public readonly List<Point3> Pts = [];
    /// <summary>Triangles, three indices into Pts each, counter-clockwise seen from the outside.</summary>
    public readonly List<int> Tris = [];
    /// <summary>Draw as edges only.</summary>
    public bool Wireframe;

    /// <summary>Moves every vertex by m.</summary>
    public void Xform(Matrix3 m)
    {
        for (int i = 0; i < Pts.Count; i++) Pts[i] = Pts[i] * m;
    }

    void AddQuad(int a, int b, int c, int d) => Tris.AddRange([a, b, c, a, c, d]);

    /// <summary>
    /// A strip of quads from pairs of points (base0, top0, base1, top1, ...), like a fence along the base points.
    /// </summary>
    public static Mesh3 MakeFenceWall(IReadOnlyList<Point3> pairs)
    {
        var m = new Mesh3();
        m.Pts.AddRange(pairs.Take(pairs.Count & ~1));
        for (int i = 0; i + 3 < m.Pts.Count; i += 2) m.AddQuad(i, i + 2, i + 3, i + 1);
        return m;
    }

    /// <summary>A UV sphere with div segments round the equator and div/2 from pole to pole.</summary>
    public static Mesh3 MakeSphere(Point3 center, double radius, int div)
    {
        var m = new Mesh3();
        int nLat = Math.Max(2, div / 2), nLon = Math.Max(3, div);
        for (int i = 0; i <= nLat; i++) {
            double phi = Math.PI * i / nLat;                    // from the north pole
            for (int j = 0; j <= nLon; j++) {
                double th = 2 * Math.PI * j / nLon;
                m.Pts.Add(center + new Vector3(Math.Sin(phi) * Math.Cos(th), Math.Sin(phi) * Math.Sin(th), Math.Cos(phi)) * radius);
            }
        }
        int row = nLon + 1;
        for (int i = 0; i < nLat; i++)
            for (int j = 0; j < nLon; j++) {
                int a = i * row + j;
                m.AddQuad(a, a + row, a + row + 1, a + 1);
            }
        return m;
    }

    /// <summary>A flat ring in the XY plane through center, from radius out to radius + width.</summary>
    public static Mesh3 MakeEquatorialAnnulusDisk(Point3 center, double radius, double width, int div)
    {
        var m = new Mesh3();
        int n = Math.Max(3, div);
        for (int j = 0; j <= n; j++) {
            double th = 2 * Math.PI * j / n;
            var dir = new Vector3(Math.Cos(th), Math.Sin(th), 0);
            m.Pts.Add(center + dir * radius);
            m.Pts.Add(center + dir * (radius + width));
        }
        for (int j = 0; j < n; j++) m.AddQuad(2 * j, 2 * j + 1, 2 * j + 3, 2 * j + 2);
        return m;
    }
}
