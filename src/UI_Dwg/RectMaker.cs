/*
 * Draws an axis-aligned rectangle from corner P0. Width and height come from boxes 2 and 3 or,
 * from the mouse, from P1 minus P0. P1 is rebuilt after each typed value so the opposite corner
 * stays in step.
 */
namespace Flux;

using static UIModeName;

internal sealed class RectMaker : OnePlineMaker {
  public RectMaker(Drawing2 dwg) : base(dwg, Rect, 2, 3500, 3502) {
    CtrlClickFinish = true;
  }

  double mW, mH;

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: P0 = Geo.P2(value, P0.Y); break;
    case 1: P0 = Geo.P2(P0.X, value); break;
    case 2: mW = value; break;
    case 3: mH = value; break;
    }
    P1 = P0.Move(mW, mH);
  }

  protected override void OnMouse(int phase, bool click) {
    if (phase == 0) {
      Set(0, P0, click);
      return;
    }
    Set(2, mW = P1.X - P0.X, click);
    Set(3, mH = P1.Y - P0.Y, click);
  }

  protected override Pline MakePline(int phase) {
    if (phase != 1) return null;
    var pt = Geo.P2(Arg[0], Arg[1]);
    // The corner comes from boxes 0 and 1, so typed coordinates count even before P0 is read back.
    return Pline.MakeRectangle(new Bound2(pt, pt.Move(mW, mH)));
  }
}
