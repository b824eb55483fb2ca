/*
 * Draws a regular polygon around a circle. P0 is the center, and the distance and angle to P1 set
 * mRadius and mAng, which boxes 3 and 4 can override. The side count from box 0 is saved to a
 * static field on completion for the next use.
 */
namespace Flux;

using static UIModeName;
using static SDecimal;

internal sealed class PolygonCircumscribedMaker : PolygonMaker {
  public PolygonCircumscribedMaker(Drawing2 dwg) : base(dwg, PolygonCircum, 2, 3509, 3511) {
    SetInputType(0, EWidgetInput.Number);
    SetInputType(4, EWidgetInput.Angle);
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
    Set(3, mRadius = P1.DistTo(P0), click);
    Set(4, mAng = P0.AngleTo(P1), click);
  }

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 1: P0 = Geo.P2(value, P0.Y); break;
    case 2: P0 = Geo.P2(P0.X, value); break;
    case 3: P1 = P0.RadialMove(mRadius = value, mAng); break;
    case 4: P1 = P0.RadialMove(mRadius, mAng = value); break;
    }
  }

  protected override Pline MakePline(int phase) {
    if (phase != 1 || Sides < 3) return null;

    var pl = new Pline { IsClosed = true };
    // mRadius is the apothem, so vertices lie mRadius / cos(half the exterior angle) out. A
    // hexagon gives mRadius / cos 30°, about 1.155 × mRadius.
    var sc = mRadius / Math.Cos((PI - IntAngle) / 2);
    for (int ii = 0; ii < Sides; ++ii) {
      // Starting half an exterior step past mAng puts an edge midpoint, not a vertex, in P1's
      // direction.
      var ang = ii * (PI - IntAngle) + mAng + (PI - IntAngle) / 2;
      pl.Add(Pt1.RadialMove(sc, ang));
    }
    return pl;
  }

  double mRadius, mAng;
}
