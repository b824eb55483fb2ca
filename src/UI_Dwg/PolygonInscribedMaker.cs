/*
 * Draws a regular polygon inside a circle. P0 is the center, and the distance and angle to P1 give
 * mRadius and mAngle, the vertex distance and the first vertex direction, which boxes 3 and 4 can
 * override. The side count from box 0 is saved to a static field on completion.
 */
namespace Flux;

using static UIModeName;
using static SDecimal;

internal sealed class PolygonInscribedMaker
  : PolygonMaker
{
  public PolygonInscribedMaker(Drawing2 dwg) : base(dwg, PolygonIns, 2, 3506, 3508) {
    SetInputType(0, EWidgetInput.Number);
    SetInputType(4, EWidgetInput.Angle);
    CtrlClickFinish = true;
    Arg[0] = NSides;
  }

  protected override void Completed() {
    base.Completed();
    Set(0, NSides = Sides, true);
  }

  protected override void OnMouse(int phase, bool click) {
    if (phase == 0) {
      Set(1, P0, click);
      return;
    }
    Set(3, mRadius = P1.DistTo(P0), click);
    Set(4, mAngle = P0.AngleTo(P1), click);
  }

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 1: P0 = Geo.P2(value, P0.Y); break;
    case 2: P0 = Geo.P2(P0.X, value); break;
    case 3: P1 = P0.RadialMove(mRadius = value, mAngle); break;
    case 4: P1 = P0.RadialMove(mRadius, mAngle = value); break;
    }
  }

  protected override Pline MakePline(int phase) {
    if (phase != 1 || Sides < 3) return null;
    var pl = new Pline { IsClosed = true };
    for (int jj = 0; jj < Sides; ++jj) {
      // Vertices step by the exterior angle from mAngle, so the first vertex lies toward P1. A
      // hexagon uses mAngle + 0°, 60°, … 300°.
      var ang = jj * (PI - IntAngle) + mAngle;
      pl.Add(Pt1.RadialMove(mRadius, ang));
    }
    return pl;
  }

  private static int NSides = 6;
  double mAngle, mRadius; // angle towards p1
}
