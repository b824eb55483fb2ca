namespace Flux;

/// <summary>A component of a trim job: a connected set of the part's surface-model entities, and what it is for.</summary>
public class TrimModel(TrimJob job, IEnumerable<Entity3> entities)
{
    /// <summary>What a component of the job is: the part to trim, the blank it is trimmed from, or a fixture</summary>
    public enum EComponent { Part, Blank, Fixture }

    public TrimJob TrimJob { get; } = job;
    public List<Entity3> Entities { get; } = [.. entities];

    public EComponent ComponentType
    {
        get => mType;
        set { if (mType != value) { mType = value; TrimJob.ComponentsChanged(); } }
    }

    public IEnumerable<Mesh3> EnumMeshes() => Entities.SelectMany(a => a.EnumMeshes());

    EComponent mType;
}
