namespace Flux;

/// <summary>Draws an entity of a 3D model: its meshes in its colour (red while colliding, yellow while
/// highlighted), redrawn when the entity changes. Plane, bend, surface and insert entities have their own kinds so
/// that picks and panels can tell them apart.</summary>
public class Entity3VM(Entity3 ent) : VModel(ent)
{
    public Entity3 Ent { get; } = ent;

    /// <summary>The scene on display.</summary>
    public Scene Scene => UIScene;

    /// <summary>The VModel kind for an entity.</summary>
    public static Entity3VM Make(Entity3 e) => e switch {
        E3Plane p => new E3PlaneVM(p),
        E3Flex f => new E3FlexVM(f),
        E3Surface s => new E3SurfaceVM(s),
        E3Insert i => new E3InsertVM(i),
        _ => new Entity3VM(e)
    };

    public override void Draw()
    {
        Lux.Layer = ELayer.Model;
        Lux.Color = Ent.IsColliding ? Color32.Red : Ent.IsHighlighted ? Color32.Yellow : !Ent.Color.IsNil ? Ent.Color : Ent.Layer?.Color ?? Color32.Gray(180);
        foreach (var m in Ent.EnumMeshes()) Lux.DrawMesh(m);
    }

    protected override void OnShow() => Ent.PWatch(OnEntChanged);
    protected override void OnHide() => Ent.PUnwatch(OnEntChanged);

    void OnEntChanged(object sender, EProp prop) => Redraw();
}

/// <summary>Draws a flat face of the sheet, with its outline and holes on both faces.</summary>
public class E3PlaneVM(E3Plane plane) : Entity3VM(plane)
{
    public override void Draw()
    {
        base.Draw();
        var p = (E3Plane) Ent;
        Lux.Color = Color32.Black;
        foreach (var loop in p.TrueShape)
        {
            var pts = loop.Discretize(MeshMaker.Tol);
            Lux.Draw(EDraw.LineLoop, pts.Select(a => a * p.Xfm));
            Lux.Draw(EDraw.LineLoop, pts.Select(a => a * p.Xfm + p.ThickVector));
        }
    }
}

/// <summary>Draws a bend of the sheet.</summary>
public class E3FlexVM(E3Flex flex) : Entity3VM(flex);

/// <summary>Draws a face of a solid model with its trimming edges.</summary>
public class E3SurfaceVM(E3Surface surface) : Entity3VM(surface)
{
    public override void Draw()
    {
        base.Draw();
        Lux.Color = Color32.Black;
        foreach (var c in ((E3Surface) Ent).Surface.XYZTrims.SelectMany(a => a.Curves))
            Lux.Draw(EDraw.LineStrip, c.Discretize());
    }
}

/// <summary>Shows a block insert: the block's entities, moved by the insert's transform.</summary>
public class E3InsertVM(E3Insert ins) : Entity3VM(ins)
{
    public new E3Insert Obj => (E3Insert) Ent;

    public override Matrix3 GetXFM() => ((E3Insert) Ent).Xfm;

    public override void Draw() { }

    public override VModel GetChildVM(int n)
    {
        var ents = ((E3Insert) Ent).Block.Entities;
        if (mKids.Count != ents.Count) { mKids.Clear(); mKids.AddRange(ents.Select(Make)); }
        return n < mKids.Count ? mKids[n] : null;
    }

    readonly List<VModel> mKids = [];
}

/// <summary>Shows a 3D model: one VModel per entity, following the entity list.</summary>
public class ModelVM : VModel
{
    public ModelVM(Model3 model) : base(model) => Model = model;

    public Model3 Model { get; }

    public Scene Scene => UIScene;

    public override VModel GetChildVM(int n)
    {
        if (mKids == null) mKids = [.. Model.Entities.Select(Entity3VM.Make)];
        return n < mKids.Count ? mKids[n] : null;
    }

    protected override void OnShow() => Model.Entities.Changed += OnEntitiesChanged;
    protected override void OnHide() => Model.Entities.Changed -= OnEntitiesChanged;

    void OnEntitiesChanged(object sender, AListEventArgs e)
    {
        var old = mKids ?? [];
        var keep = old.Where(a => Model.Entities.Contains(a.Ent)).ToDictionary(a => a.Ent);
        mKids = [.. Model.Entities.Select(a => keep.TryGetValue(a, out var vm) ? vm : Entity3VM.Make(a))];
        foreach (var gone in old.Except(mKids)) gone.Removed(this);
        ChildAdded();
    }

    List<Entity3VM> mKids;
}
