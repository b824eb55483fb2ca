namespace Flux;

/// <summary>Shows a 2D drawing: one <see cref="Entity2VM"/> per entity, following the entity list; a fill colour
/// (when not Nil) fills the outer outlines, as in nests and shape thumbnails. <see cref="Pick"/> finds the entity
/// under the mouse.</summary>
public class DrawingVM : VModel
{
    public DrawingVM(Drawing2 dwg) : base(dwg) => Dwg = dwg;

    /// <summary>A DrawingVM for the view <paramref name="skin"/>.</summary>
    public static DrawingVM Make(Drawing2 dwg, EPartView skin = EPartView.Drawing) => new(dwg) { Skin = skin };

    public Drawing2 Dwg { get; }

    /// <summary>The view this drawing shows in (Drawing, Nested, Shape...).</summary>
    public EPartView Skin { get; set; } = EPartView.Drawing;

    /// <summary>Fill of the outer outlines; Nil for none.</summary>
    public Color32 FillColor
    {
        get => mFill;
        set { mFill = value; Redraw(); }
    }

    /// <summary>True while the outer outlines are filled (in the drawing fill colour); the drawing panel's check box.</summary>
    public bool FillInterior
    {
        get => !mFill.IsNil;
        set => FillColor = value ? Theme.DrawingFill : Color32.Nil;
    }

    public override void Draw()
    {
        if (mFill.IsNil) return;
        Lux.Layer = ELayer.Back;
        Lux.Color = mFill;
        foreach (var pl in Dwg.OuterPlinesStd) Lux.FillPline(pl);
    }

    public override VModel GetChildVM(int n)
    {
        if (mKids == null) mKids = [.. Dwg.Entities.Select(Entity2VM.Make)];
        return n < mKids.Count ? mKids[n] : null;
    }

    /// <summary>The VModel of the visible entity nearest to <paramref name="pt"/> within the pick distance (a few
    /// pixels), or null.</summary>
    public VModel Pick(Point2 pt)
    {
        double tol = Lux.PickTolerance / Math.Max(UIScene?.PixelsPerMM ?? 1, 1e-9);
        var ent = Dwg.VisibleEntities.Select(a => (Ent: a, Dist: a.DistTo(pt))).Where(a => a.Dist <= tol).OrderBy(a => a.Dist).FirstOrDefault().Ent;
        if (ent == null) return null;
        GetChildVM(0);
        return mKids.FirstOrDefault(a => a.Ent == ent) ?? Entity2VM.Make(ent);
    }

    protected override void OnShow() => Dwg.Entities.Changed += OnEntitiesChanged;
    protected override void OnHide() => Dwg.Entities.Changed -= OnEntitiesChanged;

    void OnEntitiesChanged(object sender, AListEventArgs e)
    {
        var old = mKids ?? [];
        var keep = old.Where(a => Dwg.Entities.Contains(a.Ent)).ToDictionary(a => a.Ent);
        mKids = [.. Dwg.Entities.Select(a => keep.TryGetValue(a, out var vm) ? vm : Entity2VM.Make(a))];
        foreach (var gone in old.Except(mKids)) gone.Removed(this);
        ChildAdded();
    }

    List<Entity2VM> mKids;
    Color32 mFill = Color32.Nil;
}
