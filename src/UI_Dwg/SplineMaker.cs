/*
 * Collects clicked points in mPts and builds a spline through them once there are at least three.
 * The preview adds the live cursor as an extra point. A Ctrl-click removes the last point, an
 * Alt-click sets the closed flag and a plain click adds P0. Escape clears the points, and
 * completion adds the spline and resets.
 */
namespace Flux;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using static UIModeName;

internal class SplineMaker(Drawing2 dwg)
  : DwgWidget(dwg, Spline, 1, 3540, 0) {
  readonly List<Point2> mPts = [];
  bool miClosed;

  protected override void Completed() {
    if (mPts.Count == 0) return;
    var spl = GetSpline([.. mPts]);
    if (spl is not null)
      Dwg.Entities.Add(new E2Spline(spl));
    miClosed = false;
    mPts.Clear();
  }

  protected override void DrawMore() {
    if (mPts.Count == 0) return;
    Lux.Draw(EDraw.Vertex, [.. mPts]);
    var final = mPts.Final().EQ(P0);
    // With one point, or two when the cursor sits on the last, only a straight rubber band is
    // drawn.
    if (mPts.Count == 1 || mPts.Count == 2 & final) {
      Lux.DrawPline(Pline.MakeLine(mPts[0], P0));
      return;
    }
    var pts = new List<Point2>([.. mPts]);
    if (!final) pts.Add(P0);
    var spl = GetSpline(pts);
    if (spl is not null) Lux.DrawSpline(spl);
  }

  protected override void OnMouse(int phase, bool click) {
    if (phase == 0 & click) {
      if (UI.CtrlPressed) {
        if (mPts.Count > 0) mPts.RemoveLast();
      }
      else if (UI.AltPressed)
        miClosed = true;
      else if (!UI.ShiftPressed)
        mPts.Add(P0);
      // Ctrl and plain clicks, which edit the point list, set RejectClick; Shift and Alt clicks
      // clear it.
      RejectClick = UI.CtrlPressed || !UI.ShiftPressed && !UI.AltPressed;
    }
  }

  protected internal override void PanelKeyPressed(Key key) {
    base.PanelKeyPressed(key);
    if (key == Key.Escape)
      mPts.Clear();
  }

  Spline2 GetSpline(IList<Point2> pts) {
    if (pts.Count < 3) return null;
    // Passes !miClosed, so an Alt-click flips this argument.
    return Spline2.FromThroughPoints(pts, !miClosed);
  }
}
