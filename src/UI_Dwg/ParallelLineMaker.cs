/*
 * Offsets the segment in mSeg by a typed distance, or by the cursor's distance when that is zero.
 * For straight segments it also extends each end by the typed deltas, and holding Ctrl adds a
 * mirror copy on the far side. Typed values go straight into static fields, so they carry over to
 * the next use.
 */
namespace Flux;

using System.Collections.Generic;

internal sealed class ParallelLineMaker : ParallelPerpendicularBase {
  public ParallelLineMaker(Drawing2 dwg) : base(dwg, EMode.Parallel, 2, 3530, 3532) {
    Arg[0] = Dist;
    Arg[1] = Delta1;
    Arg[2] = Delta2;
  }

  static double Dist, Delta1, Delta2;

  protected override Pline[] MakePlines(int phase) {
    if (phase != 1 || mSeg is null) return null;
    var setback = new List<Pline>(2);
    var seg = mSeg.Value;
    var dist = Dist;
    // A zero distance follows the cursor. The distance is negated for points right of a line, or
    // for the side of an arc picked by comparing IsCCW with whether P1 lies outside the circle.
    if (dist == 0) {
      dist = seg.DistTo(P1, true);
      if (seg.IsCurved ?
        seg.IsCCW == (P1.DistTo(seg.Center) >  seg.Radius) :
        !P1.LeftOf(seg.A, seg.B))
        dist = -dist;
    }
    var setseg = seg.Offset(dist);
    if (!seg.IsCurved) {
      if (Delta1 != 0 || Delta2 != 0) {
        // With mLie below 0.5, Delta1 goes to the A end and Delta2 to the B end; otherwise they
        // swap. Each end moves outward along the segment's own direction.
        var a = setseg.A.RadialMove(mLie < .5 ? Delta1 : Delta2, seg.Slope + Math.PI);
        var b = setseg.B.RadialMove(mLie < .5 ? Delta2 : Delta1, seg.Slope);
        setseg = new Segment(a, b);
      }
    }
    setback.Add(setseg.ToPline());
    if (UI.CtrlPressed)
      setback.Add(GetOtherPline(setseg));
    return setback.ToArray();
  }

  protected override void TypedIn(int box, double value) {
    switch (box) {
    case 0: Dist = value; break;
    case 1: Delta1 = value; break;
    case 2: Delta2 = value; break;
    }
  }

  Pline GetOtherPline(Segment first) {
    if (mSeg is not Segment seg) return null;
    // The mirror arc sits R on the other side of seg from first: inward when first is the larger
    // arc, outward otherwise. None is made when R exceeds the segment radius.
    if (seg.IsCurved) {
      double R = first.A.DistToCircle(seg.Center, seg.Radius);
      if (R > seg.Radius) return null;
      bool big = first.Radius > seg.Radius;
      double ang1 = seg.Center.AngleTo(seg.A);
      if (big) ang1 += Math.PI;
      double ang2 = seg.Center.AngleTo(seg.B);
      if (big) ang2 += Math.PI;
      var A = seg.A.RadialMove(R, ang1);
      var B = seg.B.RadialMove(R, ang2);
      var newSeg = new Segment(A, seg.Center, B, seg.IsCCW);
      newSeg.SetCircle(seg.IsCircle);
      return newSeg.ToPline();
    }
    // first.A moves twice its distance to the line, toward the line, so an offset of 3 becomes a
    // move of 6 and the copy lands 3 on the other side.
    double a = first.A.AngleTo(first.A.SnapToLine(seg.A, seg.B));
    double d = 2 * first.A.DistToLine(seg.A, seg.B);
    var A2 = first.A.RadialMove(d, a);
    var B2 = first.B.RadialMove(d, a);
    return new Segment(A2, B2).ToPline();
  }
}
