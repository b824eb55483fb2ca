/*
 * Builds a straight line from the mouse or from typed values. Boxes 0–1 hold the start point, 2–3
 * the X and Y offset, and 4–5 the length and angle. Each edit recomputes P1 and refreshes the
 * other boxes so the forms agree, and MakePline draws from the start boxes plus the cached offset
 * mVec.
 */
namespace Flux;

internal sealed class LineMaker : OnePlineMaker {
  public LineMaker(Drawing2 dwg) : base(dwg, EMode.Line, 2, 353, 355) {
    SetInputType(5, EWidgetInput.Angle);
    CtrlClickFinish = true;
  }
  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: P0 = Geo.P2(value, P0.Y); break;
    case 1: P0 = Geo.P2(P0.X, value); break;
    case 2: P1 = P0.Move(value, Arg[3]); break;
    case 3: P1 = P0.Move(Arg[2], value); break;
    case 4: P1 = P0.RadialMove(value, Arg[5]); break;
    case 5: P1 = P0.RadialMove(Arg[4], value); break;
    }
    switch (box) {
    // Moving the start keeps the current length and angle, so the end point travels with it.
    case 0 or 1:
      P1 = P0.RadialMove(Arg[4], Arg[5]);
      Set(2, P1 - P0, true);
      break;
    case 2 or 3:
      Set(4, P0.DistTo(P1), true);
      Set(5, P0.AngleTo(P1), true);
      break;
    case 4 or 5:
      Set(2, P1 - P0, true);
      break;
    }
    mVec = P1 - P0;
  }
  protected override void OnMouse(int phase, bool click) {
    if (phase == 0) {
      Set(0, P0, click);
      return;
    }
    mVec = P1 - P0;
    Set(2, mVec, click);
    Set(4, mVec.Length, click);
    Set(5, mVec.Slope, click);
  }
  protected override Pline MakePline(int phase) {
    Point2 p0 = Geo.P2(Arg[0], Arg[1]);
    return phase != 1 ? null : Pline.MakeLine(p0, p0 + mVec);
  }
  Vector2 mVec;
}
