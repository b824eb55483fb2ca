namespace Flux;

/// <summary>The trimming of one component: its trim contours (the free edges of its mesh, chained into loops; the
/// longest loop is the outer one) and which side of its surface is cut from.</summary>
public class TrimPartCAM
{
    public TrimPartCAM(TrimJobCAM parent, TrimModel model)
    {
        Parent = parent;
        Model = model;
        var loops = FindBoundaryLoops(model.EnumMeshes());
        int outer = loops.Count == 0 ? -1 : loops.IndexOf(loops.MaxBy(a => Perimeter(a.Pts)));
        Contours = [.. loops.Select((a, i) => new TrimContourCAM(this, a.Pts, a.Normals, i == outer))];
    }

    public TrimJobCAM Parent { get; }
    public TrimModel Model { get; }
    public TrimTech Tech => Parent.Tech;
    public List<TrimContourCAM> Contours { get; }

    /// <summary>Where the component lies in the job (components are in the part's coordinates)</summary>
    public Matrix3 PlacementXfm => Matrix3.Identity;

    /// <summary>True when the surface is cut from its back side (the attitudes turned over)</summary>
    public bool CutSurfaceInverted { get; private set; }

    public void SkipInnerTrims(bool skip) => Contours.Where(a => !a.IsOuter).ForEach(a => a.IsSkipped = skip);

    public void SkipOuterTrim(bool skip) => Contours.Where(a => a.IsOuter).ForEach(a => a.IsSkipped = skip);

    public void InvertCutSurface()
    {
        CutSurfaceInverted = !CutSurfaceInverted;
        Tech.ToolpathDirty();
    }

    /// <summary>The loops of the mesh edges used by one triangle only, each point with the mean normal of the
    /// triangles of its two edges; vertices closer than 1e-4 are one</summary>
    public static List<(List<Point3> Pts, List<Vector3> Normals)> FindBoundaryLoops(IEnumerable<Mesh3> meshes)
    {
        var ids = new Dictionary<(long, long, long), int>();
        var pts = new List<Point3>();
        var edges = new Dictionary<(int, int), Vector3>();   // directed edge -> normal of its triangle
        foreach (var m in meshes)
        {
            var map = m.Pts.Select(p => {
                var key = ((long)Math.Round(p.X * 1e4), (long)Math.Round(p.Y * 1e4), (long)Math.Round(p.Z * 1e4));
                if (!ids.TryGetValue(key, out int id)) { ids[key] = id = pts.Count; pts.Add(p); }
                return id;
            }).ToArray();
            for (int t = 0; t + 2 < m.Tris.Count; t += 3)
            {
                int a = map[m.Tris[t]], b = map[m.Tris[t + 1]], c = map[m.Tris[t + 2]];
                var n = ((pts[b] - pts[a]) * (pts[c] - pts[a])).Normalized();
                foreach (var (u, v) in new[] { (a, b), (b, c), (c, a) })
                    if (u != v && !edges.Remove((v, u))) edges[(u, v)] = n;
            }
        }
        var next = new Dictionary<int, (int To, Vector3 N)>();
        foreach (var ((u, v), n) in edges) next.TryAdd(u, (v, n));
        var loops = new List<(List<Point3>, List<Vector3>)>();
        var used = new HashSet<int>();
        foreach (int start in next.Keys)
        {
            if (used.Contains(start)) continue;
            var loopIds = new List<int>();
            var ns = new List<Vector3>();
            int cur = start;
            while (used.Add(cur) && next.TryGetValue(cur, out var e))
            {   loopIds.Add(cur);
                ns.Add(e.N);
                cur = e.To;
            }
            if (cur != start || loopIds.Count < 3) continue;
            var normals = ns.Select((n, i) => (n + ns[(i - 1 + ns.Count) % ns.Count]).Normalized()).ToList();
            loops.Add((loopIds.Select(i => pts[i]).ToList(), normals));
        }
        return loops;
    }

    static double Perimeter(List<Point3> pts) => pts.Select((p, i) => p.DistTo(pts[(i + 1) % pts.Count])).Sum();
}
