/*
 * Draws a regular polygon from one edge. Pt1 is the first vertex, and the length and direction to
 * P1, or to boxes 3 and 4 in keyboard mode, set that edge. Each later vertex turns by the exterior
 * angle, clockwise while Shift is held. Holding Ctrl reuses the last edge and writes its end point
 * to box 3.
 */
namespace Flux;

using static UIModeName;
using static SDecimal;

internal sealed class PolygonEdgeMaker : PolygonMaker {
  public PolygonEdgeMaker(Drawing2 dwg) : base(dwg, PolygonEdge, 2, 3512, 3514) {
    if (BA.Testing) NSides = 6;
    SetInputType(0, EWidgetInput.Number);
    CtrlClickFinish = true;
    Arg[0] = NSides;
  }

  static int NSides = 6;

  protected override void Completed() {
    base.Completed();
    Set(0, NSides = Sides, true);
  }

  protected override void OnMouse(int phase, bool click) {
    if (phase == 0) {
      Set(1, P0, click);
      return;
    }
    Set(3, P1, click);
  }

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 1: P0 = Geo.P2(value, P0.Y); break;
    case 2: P0 = Geo.P2(P0.X, value); break;

    case 3: P1 = Geo.P2(value, P1.Y); break;
    case 4: P1 = Geo.P2(P1.X, value); break;
    }
  }

  protected override Pline MakePline(int phase) {
    if (phase != 1 || Sides < 3) return null;
    // With Ctrl, mEdge, mAngle and mSign keep the values from the last frame without Ctrl.
    if (UI.CtrlPressed)
      Set(3, Pt1.RadialMove(mEdge, mAngle), true);
    else {
      var pt = P1;
      if (KeyboardMode)
        pt = Geo.P2(Arg[3], Arg[4]);
      mEdge = Pt1.DistTo(pt);
      mAngle = Pt1.AngleTo(pt);
      mSign = UI.ShiftPressed ? -1 : 1;
    }
    var pl = new Pline { IsClosed = true };
    pl.Add(Pt1);
    var pt0 = Pt1;
    for (int ii = 1; ii < Sides; ++ii) {
      // Edge ii leaves at mAngle plus (ii − 1) exterior angles. For a square with mSign 1 the
      // edges run at 0°, 90° and 180°, and the closed flag adds the fourth.
      var pt = pt0.RadialMove(mEdge, mSign * ((PI - IntAngle) * (ii - 1)) + mAngle);
      pl.Add(pt);
      pt0 = pt;
    }
    return pl;
  }

  int mSign;
  double mEdge, mAngle;
}
