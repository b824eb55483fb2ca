namespace Flux;

/// <summary>A piece of the sheet of a sheet-metal model (a flat <see cref="E3Plane"/> or a bend <see cref="E3Flex"/>),
/// linked into a tree from the base plane: <see cref="Leeward"/> is the piece it hangs from, <see cref="Windward"/>
/// the pieces hanging from it.</summary>
public abstract class E3Thick : Entity3
{
    /// <summary>Sheet thickness; a change rebuilds the meshes.</summary>
    public double Thickness
    {
        get => mThickness;
        set { mThickness = value; ShapeChanged(); }
    }

    /// <summary>The piece this one hangs from (toward the base plane); null for the base plane.</summary>
    public E3Thick Leeward { get; internal set; }

    /// <summary>The pieces hanging from this one.</summary>
    public IEnumerable<E3Thick> Windward => mWindward;

    /// <summary>All pieces of the sheet connected to this one (itself included).</summary>
    public E3Thick[] GetConnected()
    {
        var seen = new HashSet<E3Thick> { this };
        var todo = new Stack<E3Thick>([this]);
        while (todo.Count > 0)
        {
            var t = todo.Pop();
            foreach (var n in t.mWindward.Append(t.Leeward))
                if (n != null && seen.Add(n)) todo.Push(n);
        }
        return [.. seen];
    }

    public override IEnumerable<Mesh3> EnumMeshes() { yield return mMesh ??= MakeMesh(); }

    protected abstract Mesh3 MakeMesh();

    /// <summary>The geometry changed: the mesh is made again when next asked for.</summary>
    protected void ShapeChanged() { mMesh = null; PFire(EProp.Shape); }

    internal void LinkTo(E3Thick leeward)
    {
        Leeward?.mWindward.Remove(this);
        Leeward = leeward;
        if (leeward != null && !leeward.mWindward.Contains(this)) leeward.mWindward.Add(this);
    }

    internal void Unlink() { Leeward = null; mWindward.Clear(); }

    readonly List<E3Thick> mWindward = [];
    double mThickness;
    Mesh3 mMesh;
}
