/*
 * Draws a line of a remembered length and angle that touches the curved segment under the snap. It
 * starts at whichever of the two tangent points with that slope lies nearer P0. The mouse sets
 * nothing directly, and Completed saves the typed length and angle to static fields so the next
 * use starts from them.
 */
namespace Flux;

using static UIModeName;

internal sealed class LineTangentMaker : OnePlineMaker {
  public LineTangentMaker(Drawing2 dwg) : base(dwg, LineTangent, 1, 2538, 2539) {
    SetInputType(1, EWidgetInput.Angle);
    TypingShiftsPhase = false;
    KeyboardMouseTandem = true;
    Arg[0] = Length;
    Arg[1] = Angle;
  }

  static double Length = 4 * Widget.AnInch, Angle = 45.D2R();

  protected override void Completed() {
    base.Completed();
    var (length, angle) = (Arg[0], Arg[1]);
    Length = length;
    Angle = angle;
  }

  protected override void OnMouse(int phase, bool click) { }

  /// <summary>Find closest tangent, with slope as given, to arc in the snapped segment.
  /// Return line with length Arg[0] and angle Arg[1].</summary>
  protected override Pline MakePline(int phase) {
    if (Snap.Segment is null || Arg[0].IsZero()) return null;
    if (!Snap.Segment.Value.IsCurved) return null;
    var seg = Snap.Segment.Value;
    Point2 C = seg.Center;
    double R = seg.Radius;
    // Tangent points lie one radius from the center, perpendicular to the line's angle, one on
    // each side.
    Point2 T1 = C.RadialMove(R, Arg[1] - D90), T2 = C.RadialMove(-R, Arg[1] - D90);
    if (P0.DistToSq(T2) < P0.DistToSq(T1)) T1 = T2;
    return Pline.MakeLine(T1, T1.RadialMove(Arg[0], Arg[1]));
  }
}
