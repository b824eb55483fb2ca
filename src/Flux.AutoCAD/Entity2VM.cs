namespace Flux;

/// <summary>Draws an entity of a 2D drawing in its colour and line type (highlighted while selected), redrawn when
/// the entity changes; entities on hidden layers are not drawn. Inserts and dimensions show their block's entities.</summary>
public class Entity2VM(Entity2 ent) : VModel(ent)
{
    public Entity2 Ent { get; } = ent;

    /// <summary>The VModel for an entity.</summary>
    public static Entity2VM Make(Entity2 e) => e switch {
        E2Insert or E2Dimension => new Entity2BlockVM(e),
        E2Profile p => new E2ProfileVM(p),
        _ => new Entity2VM(e)
    };

    public override void Draw()
    {
        if (Ent.Layer?.Visible == false) return;
        bool bend = Ent is E2Bendline;
        var layer = bend ? (((E2Bendline) Ent).Angle > 0 ? ELayer.BendUp : ELayer.BendDown) : Ent is E2Dimension ? ELayer.Dims : ELayer.Drawing;
        Lux.Layer = layer;
        Lux.Color = UILayers.GetColor(layer, Ent.IsSelected ? EMood.Hot : Mood, bend ? Color32.Nil : Ent.DrawColor);
        Lux.Linetype = bend ? UILayers.Get(layer).LineType : Ent.Layer?.LineType ?? ELType.Solid;
        switch (Ent)
        {
            case E2Pline ep: Lux.DrawPline(ep.Pline); break;
            case E2Point pt: Lux.DrawPointMarker(pt.Pt, 9); break;
            case E2Text tx: tx.Plines.ForEach(Lux.DrawPline); break;
            case E2Spline sp: Lux.DrawSpline(sp.Spline); break;
            case E2Profile pr: Lux.DrawPline(pr.Profile.Outline); break;
            case E2Bendline bl: Lux.Draw(EDraw.Lines, bl.Pts); break;
        }
        Lux.Linetype = ELType.Solid;
    }

    protected override void OnShow() => Ent.PWatch(OnEntChanged);
    protected override void OnHide() => Ent.PUnwatch(OnEntChanged);

    void OnEntChanged(object sender, EProp prop) => Redraw();
}

/// <summary>Shows a block insert (moved by its transform) or a dimension: one VModel per entity of the block.</summary>
public class Entity2BlockVM(Entity2 ent) : Entity2VM(ent)
{
    public override Matrix3 GetXFM() => Ent is E2Insert ins ? ins.Xfm.ToMatrix3() : null;

    public override void Draw() { }

    public override VModel GetChildVM(int n)
    {
        var ents = Ent is E2Insert ins ? ins.Block?.Entities ?? [] : ((E2Dimension) Ent).Block.Entities;
        if (mKids.Count != ents.Count || mKids.Where((k, i) => k.Ent != ents[i]).Any())
        {
            mKids.Clear();
            mKids.AddRange(ents.Select(Make));
        }
        return n < mKids.Count ? mKids[n] : null;
    }

    readonly List<Entity2VM> mKids = [];
}
