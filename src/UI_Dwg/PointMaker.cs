/*
 * Adds a single point entity at P0, which comes from the mouse or from X and Y typed in boxes 0
 * and 1.
 */
namespace Flux;

using static Flux.UIModeName;

/// <summary>Add point entity.</summary>
internal sealed class PointMaker(Drawing2 dwg)
  : DwgWidget(dwg, Point, 1, 2508, 2509) {
  protected override void Completed() => Dwg.Entities.Add(new E2Point(P0));

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: P0 = Geo.P2(value, P0.Y); break;
    case 1: P0 = Geo.P2(P0.X, value); break;
    }
  }

  protected override void OnMouse(int phase, bool click) => Set(0, P0, click);

  protected override void DrawMore() { }
}
