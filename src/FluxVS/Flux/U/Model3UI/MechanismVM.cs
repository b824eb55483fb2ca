namespace Flux;

/// <summary>Shows a node of a mechanism: its geometry (red while colliding) placed by its joint, with the nodes
/// under it (of the variant in use) as children.</summary>
public class MechanismVM : VModel
{
    MechanismVM(Mechanism mech) : base(mech) => Mech = mech;

    public static MechanismVM Make(Mechanism mech) => mech == null ? null : new MechanismVM(mech);

    public Mechanism Mech { get; }
    public new Mechanism Obj => Mech;

    public Scene Scene => UIScene;

    public override Matrix3 GetXFM() => Mech.LocalXfm;

    public override void Draw()
    {
        var model = Mech.ActiveModel;
        if (model == null) return;
        Lux.Layer = ELayer.Model;
        foreach (var e in model.Entities)
        {
            Lux.Color = Mech.IsColliding ? Color32.Red : Mech.IsSelected ? Color32.Yellow : !e.Color.IsNil ? e.Color : Color32.Gray(160);
            foreach (var m in e.EnumMeshes()) Lux.DrawMesh(m);
        }
    }

    protected override void OnShow() => Mech.Changed += OnChanged;
    protected override void OnHide() => Mech.Changed -= OnChanged;

    void OnChanged()
    {
        if (mVariant != Mech.NVariant) ChildAdded();   // the variant's sub-tree comes on display
        Redraw();
    }

    public override VModel GetChildVM(int n)
    {
        var kids = Mech.ActiveChildren.ToList();
        if (mVariant != Mech.NVariant || mKids.Count != kids.Count)
        {
            mKids.ForEach(a => a.Removed(this));
            mKids.Clear();
            mKids.AddRange(kids.Select(a => new MechanismVM(a)));
            mVariant = Mech.NVariant;
        }
        return n < mKids.Count ? mKids[n] : null;
    }

    readonly List<MechanismVM> mKids = [];
    int mVariant;
}
