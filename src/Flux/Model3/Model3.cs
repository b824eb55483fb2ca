namespace Flux;

/// <summary>A 3D model of a part: its entities (sheet-metal planes and bends, surfaces, meshes, block inserts), layers
/// and blocks, what kind of model it is, and for sheet metal the base plane the unfolding starts from.</summary>
public partial class Model3
{
    /// <summary>What a model is (decides its icon and which views and techs it allows).</summary>
    public enum ECategory { PressBrake, TrueShape, Component, Mechanism, Weldment, SubAsm, Solid2D, Tube, Mesh }

    public Model3() => Entities = new EntityList(this);

    /// <summary>The part this model belongs to (null for a model shown on its own).</summary>
    public Part Owner { get; set; }

    /// <summary>The entities; adding one makes this model its owner.</summary>
    public AList<Entity3> Entities { get; }

    public List<Layer2> Layers { get; } = [];
    public List<Block3> Blocks { get; } = [];

    /// <summary>The kind of model: a sheet-metal model while it holds planes, else as set.</summary>
    public ECategory Category
    {
        get => mCategory ?? (Entities.Any(a => a is E3Thick) ? ECategory.PressBrake : Entities.Any(a => a is E3Surface) ? ECategory.TrueShape : ECategory.Mesh);
        set => mCategory = value;
    }

    /// <summary>True once the model has been taught as a known component.</summary>
    public bool IsIdentified { get; set; }

    public void Add(Entity3 ent) => Entities.Add(ent);

    public Bound3 Bound
    {
        get
        {
            var b = Bound3.Empty;
            foreach (var p in EnumMeshes().SelectMany(a => a.Pts))
                b = new Bound3(Math.Min(b.XMin, p.X), Math.Min(b.YMin, p.Y), Math.Min(b.ZMin, p.Z), Math.Max(b.XMax, p.X), Math.Max(b.YMax, p.Y), Math.Max(b.ZMax, p.Z));
            return b;
        }
    }

    /// <summary>All meshes of all entities, in model coordinates.</summary>
    public IEnumerable<Mesh3> EnumMeshes() => Entities.SelectMany(a => a.EnumMeshes());

    public IEnumerable<E3Flex> Flexes => Entities.OfType<E3Flex>();
    public IEnumerable<E3Plane> Planes => Entities.OfType<E3Plane>();

    /// <summary>The plane the unfolding and folding start from (the first plane unless set).</summary>
    public E3Plane Baseplane
    {
        get => mBaseplane != null && mBaseplane.Model == this ? mBaseplane : Planes.FirstOrDefault();
        private set => mBaseplane = value;
    }

    /// <summary>Makes <paramref name="plane"/> the base plane: the links between planes and bends are turned to lead from it.</summary>
    public void ResetBaseplane(E3Plane plane)
    {
        Baseplane = plane;
        SheetLinks.Build(this);
    }

    /// <summary>True when the user chose the base plane for folding (the folding keeps it).</summary>
    public bool FixFoldBaseplane { get; set; }

    /// <summary>True to mirror the flat after unfolding (the flat is seen from the other side).</summary>
    public bool MirrorAfterUnfold { get; set; }

    /// <summary>Changes the sheet thickness of a sheet-metal model from <paramref name="oldT"/> to <paramref name="newT"/>,
    /// keeping the inner faces and radii; false (nothing changed) if the model has no sheet or a bend would get no room.</summary>
    public bool UpdateThickness(double oldT, double newT, bool keepOuter)
    {
        var thick = Entities.OfType<E3Thick>().ToList();
        if (thick.Count == 0 || !(newT > 0)) return false;
        if (Flexes.Any(f => f.Radius + (keepOuter ? oldT - newT : 0) <= 0)) return false;
        foreach (var f in Flexes)
            if (keepOuter) f.Radius += oldT - newT;
        foreach (var t in thick)
        {
            var tail = (t as E3Flex)?.GetTailCS();
            t.Thickness = newT;
            if (t is E3Flex f) f.MoveWindward(tail.Value);         // the pieces beyond the bend follow its tail
        }
        return true;
    }

    /// <summary>Replaces a block insert by copies of the block's entities, placed; returns the owner part to show again.</summary>
    public Part ExplodeOneBlock(E3Insert ins)
    {
        if (ins?.Block == null || !Entities.Contains(ins)) return null;
        Entities.Remove(ins);
        foreach (var e in ins.Block.Entities)
            Entities.Add(e.CopyXformed(ins.Xfm));
        if (Owner != null) Owner.IsDirty = true;
        return Owner;
    }

    sealed class EntityList(Model3 model) : AList<Entity3>
    {
        protected override void OnAdded(Entity3 item) => item.Model = model;
        protected override void OnRemoving(Entity3 item) { if (item.Model == model) item.Model = null; }
    }

    ECategory? mCategory;
    E3Plane mBaseplane;
}
