/*
 * Rectangle drag selection; the box is drawn while dragging and passed to Select on release, with
 * right-to-left drags marked as crossing.
 */
namespace Flux
{
  /// <summary>
  /// Dragging envelopes around a point set.
  /// </summary>
  [DragOp(Draw = true)]
  abstract class RectSelector2D : DragOperation2D
  {
    protected abstract void Select(Bound2 bound, bool iCrossing);

    protected override void Action(EAct act)
    {
      Redraw();
      if (act == EAct.Finish) {
        // Anchor right of the release point means a crossing selection, drawn dashed in OnDraw.
        Select(new Bound2(Anchor, Pt), Anchor.X > Pt.X);
      }
    }

    public override void OnDraw()
    {
      Lux.Layer     = ELayer.Tools;
      Lux.Color     = Color32.Blue;
      Lux.Linetype  = Pt.X < Anchor.X ? ELType.Dashed0 : ELType.Solid;
      Lux.DrawPline(Pline.MakeRectangle(new Bound2(Anchor,Pt)));
    }
  }
}
