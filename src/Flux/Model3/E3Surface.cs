namespace Flux;

/// <summary>A face of a solid model: a trimmed <see cref="Surface"/> and its tessellation.</summary>
public class E3Surface(Surface surface) : Entity3
{
    public Surface Surface { get; } = surface;

    public override IEnumerable<Mesh3> EnumMeshes() { yield return Surface.Mesh3; }

    /// <summary>The faces of the model sharing an edge with this one (an end point of a trimming curve within 0.01 mm).</summary>
    public IEnumerable<E3Surface> GetNeighbors()
    {
        if (Model == null) return [];
        var mine = Ends(this);
        return Model.Entities.OfType<E3Surface>().Where(a => a != this && Ends(a).Any(p => mine.Any(q => q.DistTo(p) < 0.01)));
    }

    /// <summary>This face and all faces reached from it through neighbours.</summary>
    public IEnumerable<E3Surface> GetConnectedEnts()
    {
        var seen = new HashSet<E3Surface> { this };
        var todo = new Stack<E3Surface>([this]);
        while (todo.Count > 0)
            foreach (var n in todo.Pop().GetNeighbors())
                if (seen.Add(n)) todo.Push(n);
        return seen;
    }

    static List<Point3> Ends(E3Surface s) => [.. s.Surface.XYZTrims.SelectMany(c => c.Curves).SelectMany(c => new[] { c.Start, c.End })];
}
