/*
 * Draws a line perpendicular to the segment in mSeg, starting at the foot of P1 on it. Its length
 * is the stored Length or, when that is zero, the distance from the foot to P1. The side follows
 * the mouse, and with Ctrl the line extends equally both ways.
 */
namespace Flux;

internal sealed class PerpendicularLineMaker : ParallelPerpendicularBase {
  public PerpendicularLineMaker(Drawing2 dwg) : base(dwg, EMode.LinePerpendicular, 2, 3000, 3003) {
    Arg[0] = Length;
  }

  static double Length;

  protected override Pline[] MakePlines(int phase) {
    if (phase != 1 || mSeg is null) return null;
    var seg = mSeg.Value;
    var rSeg = seg.Radius;
    var pt = seg.IsCurved ? P1.SnapToCircle(seg.Center, rSeg) : P1.SnapToLine(seg.A, seg.B);
    var a = seg.GetSlopeAt(seg.GetLie(pt));
    var len = Length;
    if (len.IsZero())
      len = pt.DistTo(P1);
    var mouse = GLMouse.Pos2D;
    if (seg.IsCurved) {
      var rMouse = mouse.DistTo(seg.Center);
      // Adding or subtracting 90° from the tangent turns the line toward the mouse's side of the
      // arc.
      a += (rMouse < rSeg == seg.IsCCW) ? D90 : -D90;
    }
    else
      a += mouse.LeftOf(seg.A, seg.B) ? D90 : -D90;
    var sp = pt;
    var ep = sp.RadialMove(len, a);
    if (UI.CtrlPressed)
      sp = sp.RadialMove(-len, a);
    return [Pline.MakeLine(sp, ep)];
  }

  protected override void TypedIn(int box, double value) {
    if (box == 0) Length = value;
  }
}
