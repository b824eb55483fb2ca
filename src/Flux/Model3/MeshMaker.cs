namespace Flux;

/// <summary>Builds the triangle meshes of the 3D model: flat regions (ear clipping, holes bridged into the outline)
/// and solid slabs of a sheet (a region extruded by the thickness).</summary>
public static class MeshMaker
{
    /// <summary>Chord tolerance for arcs of the outlines.</summary>
    public const double Tol = 0.05;

    /// <summary>Triangles (index triples into <paramref name="pts"/>) covering the region of outline
    /// <c>loops[0]</c> minus the holes <c>loops[1..]</c>; the points come out counter-clockwise.</summary>
    public static List<int> Triangulate(IReadOnlyList<Pline> loops, List<Point2> pts)
    {
        var tris = new List<int>();
        if (loops.Count == 0 || loops[0] == null) return tris;
        var ring = Ring(loops[0], true);
        // bridge the holes (rightmost first) into the outline
        foreach (var hole in loops.Skip(1).Where(a => a != null && a.IsClosed).Select(a => Ring(a, false)).OrderByDescending(h => h.Max(p => p.X)))
        {
            int hi = hole.IndexOf(hole.MaxBy(p => p.X));
            var h = hole[hi];
            int best = -1;
            double bd = double.MaxValue;
            for (int i = 0; i < ring.Count; i++)
            {
                double d = ring[i].DistTo(h);
                if (d < bd && ring[i].X >= h.X - 1e-9 && Visible(ring, h, ring[i])) { bd = d; best = i; }
            }
            if (best < 0) best = ring.IndexOf(ring.MinBy(p => p.DistTo(h)));
            var ins = new List<Point2>();
            for (int k = 0; k <= hole.Count; k++) ins.Add(hole[(hi + k) % hole.Count]);
            ins.Add(ring[best]);
            ring.InsertRange(best + 1, ins);
        }
        int b0 = pts.Count;
        pts.AddRange(ring);
        var idx = Enumerable.Range(0, ring.Count).ToList();
        int guard = 0;
        while (idx.Count > 3 && guard++ < 10 * ring.Count * ring.Count)
        {
            bool cut = false;
            for (int i = 0; i < idx.Count && !cut; i++)
            {
                int a = idx[(i + idx.Count - 1) % idx.Count], b = idx[i], c = idx[(i + 1) % idx.Count];
                if (Cross(ring[a], ring[b], ring[c]) <= 1e-12) continue;
                bool inside = false;
                foreach (int j in idx)
                    if (j != a && j != b && j != c && !ring[j].EQ(ring[a]) && !ring[j].EQ(ring[b]) && !ring[j].EQ(ring[c]) && InTri(ring[j], ring[a], ring[b], ring[c])) { inside = true; break; }
                if (inside) continue;
                tris.AddRange([b0 + a, b0 + b, b0 + c]);
                idx.RemoveAt(i);
                cut = true;
            }
            if (!cut) idx.RemoveAt(0);   // degenerate rest: drop a point rather than loop
        }
        if (idx.Count == 3 && Cross(ring[idx[0]], ring[idx[1]], ring[idx[2]]) > 1e-12) tris.AddRange(idx.Select(i => b0 + i));
        return tris;
    }

    /// <summary>The region <paramref name="loops"/> of a plane's local XY as a closed slab from z = 0 to z = <paramref name="t"/>,
    /// moved by <paramref name="xfm"/>.</summary>
    public static Mesh3 MakeSlab(IReadOnlyList<Pline> loops, double t, Matrix3 xfm)
    {
        var m = new Mesh3();
        var flat = new List<Point2>();
        var tris = Triangulate(loops, flat);
        int n = flat.Count;
        m.Pts.AddRange(flat.Select(p => new Point3(p.X, p.Y, 0)));
        m.Pts.AddRange(flat.Select(p => new Point3(p.X, p.Y, t)));
        for (int i = 0; i < tris.Count; i += 3)
        {
            m.Tris.AddRange([tris[i], tris[i + 2], tris[i + 1]]);           // bottom, facing -z
            m.Tris.AddRange([tris[i] + n, tris[i + 1] + n, tris[i + 2] + n]);
        }
        foreach (var loop in loops.Where(a => a != null && a.IsClosed))
        {
            var pts = Ring(loop, ReferenceEquals(loop, loops[0]));
            var wall = new List<Point3>();
            foreach (var p in pts.Append(pts[0])) { wall.Add(new Point3(p.X, p.Y, 0)); wall.Add(new Point3(p.X, p.Y, t)); }
            var w = Mesh3.MakeFenceWall(wall);
            int b = m.Pts.Count;
            m.Pts.AddRange(w.Pts);
            m.Tris.AddRange(w.Tris.Select(i => i + b));
        }
        m.Xform(xfm);
        return m;
    }

    /// <summary>The loop's points, counter-clockwise for an outline, clockwise for a hole, without the closing repeat.</summary>
    static List<Point2> Ring(Pline loop, bool ccw)
    {
        var pts = loop.Discretize(Tol);
        if (pts.Count > 1 && pts[0].EQ(pts[^1])) pts.RemoveAt(pts.Count - 1);
        double area = 0;
        for (int i = 0; i < pts.Count; i++) { var a = pts[i]; var b = pts[(i + 1) % pts.Count]; area += a.X * b.Y - b.X * a.Y; }
        if ((area > 0) != ccw) pts.Reverse();
        return pts;
    }

    static bool Visible(List<Point2> ring, Point2 a, Point2 b)
    {
        for (int i = 0; i < ring.Count; i++)
        {
            Point2 p = ring[i], q = ring[(i + 1) % ring.Count];
            if (p.EQ(b) || q.EQ(b)) continue;
            if (Cross(a, b, p) * Cross(a, b, q) < 0 && Cross(p, q, a) * Cross(p, q, b) < 0) return false;
        }
        return true;
    }

    static double Cross(Point2 a, Point2 b, Point2 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

    static bool InTri(Point2 p, Point2 a, Point2 b, Point2 c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
}

/// <summary>Mesh helpers the model views use.</summary>
public static class Mesh3Extensions
{
    extension(Mesh3 mesh)
    {
        /// <summary>The number of triangles.</summary>
        public int TriangleCount => mesh.Tris.Count / 3;
    }

    /// <summary>A model showing just this mesh.</summary>
    public static Model3 ToModel(this Mesh3 mesh)
    {
        var m = new Model3();
        m.Add(new E3Mesh(mesh));
        return m;
    }
}
