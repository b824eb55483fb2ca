namespace Flux;

/// <summary>The trim job of a part: its surface model split into components (faces connected through shared edges).</summary>
public class TrimJob
{
    public TrimJob(Part part)
    {
        Part = part;
        var ents = part.SurfaceModel?.Entities.ToList() ?? [];
        var done = new HashSet<Entity3>();
        foreach (var e in ents)
        {
            if (done.Contains(e)) continue;
            var group = e is E3Surface s ? s.GetConnectedEnts().Cast<Entity3>().ToList() : [e];
            done.UnionWith(group);
            mModels.Add(new TrimModel(this, group));
        }
    }

    public Part Part { get; }
    public IReadOnlyList<TrimModel> TrimModels => mModels;

    /// <summary>The view state the trim model view left</summary>
    public object AgentState { get; set; }

    /// <summary>Raised when a component's type changes (the trim technology remakes its parts)</summary>
    public event Action Changed;

    internal void ComponentsChanged() => Changed?.Invoke();

    readonly List<TrimModel> mModels = [];
}
