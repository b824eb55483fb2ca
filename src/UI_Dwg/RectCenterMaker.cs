/*
 * Draws an axis-aligned rectangle centered on P0, storing the typed or mouse-derived width and
 * height as halves. P1 is kept at the corner offset by those halves, so typed and mouse input
 * agree.
 */
namespace Flux;

using static UIModeName;

internal sealed class RectCenterMaker : OnePlineMaker {
  public RectCenterMaker(Drawing2 dwg) : base(dwg, RectCenter, 2, 3503, 3505) {
    CtrlClickFinish = true;
  }

  double mHalfW, mHalfH;

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: P0 = Geo.P2(value, P0.Y); break;
    case 1: P0 = Geo.P2(P0.X, value); break;
    case 2: mHalfW = value / 2; break;
    case 3: mHalfH = value / 2; break;
    }
    P1 = P0.Move(mHalfW, mHalfH);
  }

  protected override void OnMouse(int phase, bool click) {
    if (phase == 0) {
      Set(0, P0, click);
      return;
    }
    // Boxes show the full size: a mouse 3 right of and 2 above the center gives width 6 and height
    // 4.
    Set(2, (mHalfW = P1.X - P0.X) * 2, click);
    Set(3, (mHalfH = P1.Y - P0.Y) * 2, click);
  }

  protected override Pline MakePline(int phase) => phase != 1 ? null
    : Pline.MakeRectangle(new Bound2(Geo.P2(Arg[0], Arg[1]).Move(-mHalfW, -mHalfH), Geo.P2(Arg[0], Arg[1]).Move(mHalfW, mHalfH)));
}
