/*
 * Shows measurements on a 3D part model as the mouse moves. Each mouse event picks the entity
 * under the cursor and turns it into a Datum: for a plane face, the plane's outline edge nearest
 * the cursor; for a flex, its two outer edges. A left-button press fixes the reference datum, and
 * every other event sets the hovered datum. OnDraw then shows the hovered entity's values and
 * draws the relation between the two: a distance within one plane, the gap between parallel
 * planes, or the angle between tilted ones.
 */
using System;
using System.Linq;
using Geo;
using Geo3D;

namespace Flux;

class Measure3D(Model3 model, EPartView view) : Measurer
{
  // Stuff to store at the time of the change //
  private Point3 mPickPt;

  // Stuff not to store //
  private readonly Model3           mModel = model;
  private readonly EPartView        mView  = view;
  private          Line3            mRay   = new Line3(Point3.Zero, Vector3.ZAxis);
  /// <summary>
  /// Reference datum, set only by a left-button press that hits a plane or flex; a press on empty
  /// space keeps the previous one.
  /// </summary>
  private          Datum            mRef;
  /// <summary>
  /// Hovered datum, replaced on every event other than a left press, and set to null when nothing
  /// measurable is under the cursor.
  /// </summary>
  private          Datum            mDrag;
  protected override void OnMouse(EMouse evt)
  {
    if (GLMouse.IsDragging) {
      return;
    }

    mText.Clear();

    // World size of one pixel unit; DrawCSBox and the offset-line arrow in DrawBetween multiply by
    // it so their marks stay a fixed size on screen at any zoom.
    mScale = 1 / Lux.UIScene.PixelsPerMM;
    mRay   = Lux.GetRay();
    var dtm = GetDatum()!;
    // A press sets only the reference, so the hovered datum keeps its old value until the next
    // motion event.
    if (evt == EMouse.L_Down) {
      if (dtm != null) {
        mRef = dtm;
      }
    } else {
      mDrag = dtm;
    }

    var pd = Lux.Pick();
    mPickPt = pd != null ? pd.PtWorld : Point3.Nil;
    Redraw();
  }

  private Datum GetDatum()
  {
    // While dragging or simulating no datum is made, so OnMouse clears mDrag (or leaves mRef
    // unchanged).
    if (GLMouse.IsDragging || FX.Simulating) {
      return null!;
    }

    var pd = Lux.Pick();
    if (pd == null) {
      return null!;
    }

    // Side effect that GetPlaneDatum and DrawOnPlane read, so it must be stored before
    // GetPlaneDatum runs.
    mptWorld = pd.PtWorld;
    return pd.VModel switch {
      E3PlaneVM evm => GetPlaneDatum(evm),
      E3FlexVM efm  => GetFlexDatum(efm),
      _             => null!
    };
  }

  /// <summary>
  /// Builds one edge line per outer corner, running along the socket X axis over the trim bound;
  /// e.g. corner (0,0,0), VecX (1,0,0) and trims XMin -5, XMax 30 give (-5,0,0) to (30,0,0). Plane
  /// and PDef stay unset.
  /// </summary>
  private static Datum GetFlexDatum(VModel efm)
  {
    Datum res = new();
    var ef = (E3Flex)efm.Obj;
    res.Flex = ef;
    for (int i = 0; i < 2; i++) {
      Point3 corner = ef.GetOuterCornerPoint(i == 0);
      var trim = new Bound2(ef.OuterTrims)!;
      var start = corner  + ef.Socket.VecX * trim.XMin;
      var end   = corner  + ef.Socket.VecX * trim.XMax;
      var line  = new Line3(start, end);
      if (i == 0)
        res.Line = line;
      else
        res.Line2= line;
    }

    return res;
  }


  private Datum GetPlaneDatum(VModel evm)
  {
    Datum res = new();
    var p = (E3Plane)evm.Obj;
    // Pose transform for bend or fold simulation views, so edges follow the part as it is shown.
    var mrk = GetBendXfm(p);
    Matrix3 xf = p.Xfm * mrk;
    
    // When the thickness vector points against the pick ray, the frame moves by the thickness so
    // the face toward the viewer is measured.
    if ((p.ThickVector * mrk).Opposing(mRay.End - mRay.Start))
    {
      xf *= Matrix3.Translation(p.ThickVector * mrk);
    }
    
    CoordSystem pxf = CoordSystem.World * xf; // coordinate systen of plane
    PlaneDef normplane = new PlaneDef(pxf.Org, p.ThickVector * mrk); // top plane in normal direction
    // The pick is snapped onto that face and taken into plane-local 2D, where the nearest segment
    // of any TrueShape outline is chosen.
    Point3 ptOnPlane = mptWorld.SnapToPlane(normplane);
    Point2 ptLocal2D = (Point2)(ptOnPlane * xf.GetInverse());
    Segment minSegment = p.TrueShape.SelectMany(a => a.Segs).MinBy(a => a.DistTo(ptLocal2D));
    if (minSegment.IsCurved)
    {
      // A curved segment becomes a 3D arc through four of its points mapped to world: start,
      // midpoint, the point at 0.75 and end.
      res.Arc = new Arc3(minSegment.A*xf, minSegment.Midpoint*xf, minSegment.GetPointAt(0.75)*xf, minSegment.B*xf);
    }
    else
    {
      res.Line  = new Line3(minSegment.A * xf, minSegment.B * xf);
    }
    // Frame origin is the snapped pick point, not the plane origin, so DrawBetween measures from
    // where the user clicked.
    res.PDef  = new CoordSystem(ptOnPlane, pxf.VecX, pxf.VecY);
    res.Plane = p;
    return res;
  }
  private Point3 mptWorld;

  /// <summary>
  /// Plane datums fill Plane, PDef and either Line or Arc; flex datums fill Flex, Line and Line2.
  /// </summary>
  private class Datum()
  {
    public E3Plane Plane;
    public E3Flex Flex;
    public CoordSystem PDef;
    public Line3? Line, Line2;
    public Arc3? Arc;
  }
  /// <summary>
  /// Draws only plane datums, so the edge lines of a flex datum are never drawn here.
  /// </summary>
  private static void DrawLineOrArc(Datum? d0)
  {
    if (d0.Plane != null)
    {
      using (new LuxNoHLR())
      {
        if (d0.Line != null)
          Lux.Draw(EDraw.Line, d0.Line.Start, d0.Line.End);
        if (d0.Line2 != null)
          Lux.Draw(EDraw.Line, d0.Line2.Start, d0.Line2.End);
        if (d0.Arc != null)
          Lux.Draw(EDraw.Dashed1, d0.Arc.Discretize());
      }
    }
  }
  /// <summary>
  /// Both datums lie in one plane; all points are flattened into d0's frame. Line to line: the
  /// cursor is projected onto d1's line, then onto d0's; e.g. edges y=0 and y=10 with cursor (3,8)
  /// give (3,10) and (3,0), distance 10. Arc cases use the arc centre instead, and an arc in d1
  /// also shows its radius.
  /// </summary>
  private void DrawOnPlane(Datum d0, Datum d1)
  {
    Matrix3.ToAndFrom(d0.PDef, out Matrix3 toDef, out Matrix3 fromDef);
    Point2 mptWorld2D = fromDef.Flatten(mptWorld);
    Point3[] ptsToDraw = null;
    double dist = 0.0;
    double rad = 0.0;
    if (d0.Line != null)
    {
      Point2 start = fromDef.Flatten(d0.Line.Start);
      Point2 end = fromDef.Flatten(d0.Line.End);
      
      if (d1.Line != null)
      {
        Point2 start2D = fromDef.Flatten(d1.Line.Start);
        Point2 end2D = fromDef.Flatten(d1.Line.End);
        Point2 proj = mptWorld2D.SnapToLine(start2D, end2D);
        Point2 proj2 = proj.SnapToLine(start, end);
        ptsToDraw = [(Point3)(proj * toDef), (Point3)(proj2 * toDef)];
        dist = proj.DistTo(proj2);
      }
      else if (d1.Arc != null)
      {
        Point2 center = fromDef.Flatten(d1.Arc.Center);
        rad = d1.Arc.Radius;
        Point2 proj2 = center.SnapToLine(start, end);
        ptsToDraw = [(Point3)(proj2 * toDef), (Point3)(center * toDef)];
        dist = proj2.DistTo(center);
      }
    }
    else if (d0.Arc != null)
    {
      Point2 center = fromDef.Flatten(d0.Arc.Center);
      if (d1.Line != null)
      {
        Point2 start = fromDef.Flatten(d1.Line.Start);
        Point2 end = fromDef.Flatten(d1.Line.End);
        Point2 proj = mptWorld2D.SnapToLine(start, end);
        ptsToDraw = [(Point3)(center * toDef), (Point3)(proj * toDef)];
        dist = proj.DistTo(center);
      }
      else if (d1.Arc != null)
      {
        Point2 center2 = fromDef.Flatten(d1.Arc.Center);
        rad = d1.Arc.Radius;
        ptsToDraw = [(Point3)(center * toDef), (Point3)(center2 * toDef)];
        dist = center2.DistTo(center);
      }
    }

    // A zero distance or radius is not shown.
    if (!dist.IsZero())
      Text(0, EGTag.Distance, dist);
    
    if (!rad.IsZero())
      Text(0, EGTag.Radius, rad);

    if (ptsToDraw != null)
    {
      using (new LuxNoHLR(ELayer.Drawing))
      {
        Lux.Draw(EDraw.Line, ptsToDraw);
        Lux.Draw(EDraw.Dots, ptsToDraw);
      }
    }
  }

  /// <summary>
  /// With no reference, only the hovered plane is marked. With two planes the case follows from the
  /// angle between their normals.
  /// </summary>
  private void DrawBetween(Datum? d0, Datum? d1)
  {
    if (d0 == null && d1 != null)
    {
      Lux.Layer = ELayer.Drawing;
      DrawCSBox(d1.PDef);
      DrawLineOrArc(d1);
      return;
    }

    if (d0 == null || d1 == null)
    {
      return;
    }
    if (d0.Plane != null && d1.Plane != null)
    {
      var cos = Math.Abs(d0.PDef.VecZ.CosineToAlreadyNormalized(d1.PDef.VecZ));
      // Parallel normals in either direction; a hovered origin within 0.1 of the reference plane
      // counts as coplanar.
      if (1.0.EQ(cos))
      {
        var def = d0.PDef.PlaneDef;
        if ((def.Dist(d1.PDef.Org) < 0.1))
        {
          Lux.Layer = ELayer.Dims;
          DrawLineOrArc(d0);
          DrawOnPlane(d0,d1);
          return;
        }

        var fO0 = d0.PDef.Org;
        var fO1 = d1.PDef.Org.SnapToPlane(d0.PDef.PlaneDef);
        var dist = fO0.DistTo(fO1) / mScale;
        // The line runs 20 screen units past the foot point when the points are over 10 apart;
        // e.g. a 100-unit distance gives factor 1.2.
        var f = dist > 10.0 ? (fO0.Along(1.0 + 20.0 / dist, fO1)) : fO1;
        Lux.Layer = ELayer.Dims;
        Lux.Draw(EDraw.Line, fO0, f);
        DrawCSBox(d0.PDef);
        DrawCSBox(d1.PDef);
        Lux.Layer = ELayer.Drawing;
        Lux.Draw(EDraw.Dots, fO1, d1.PDef.Org);
        Lux.Draw(EDraw.Line, fO1, d1.PDef.Org);
        // The shown distance is the gap between the two parallel planes, measured from the hovered
        // point.
        Text(0, EGTag.Distance, fO1.DistTo(d1.PDef.Org));
      }
      else
      {
        Lux.Layer = ELayer.Dims;
        DrawCSBox(d1.PDef);
        // The hovered origin is turned about the intersection line by the normal angle and by that
        // angle minus pi; the result nearer the reference origin sets the angle's sign.
        var line = d1.PDef.PlaneDef.Intersect(d0.PDef.PlaneDef)!;
        if (line != null)
        {
          var org1 = d1.PDef.Org;
          var vz = d0.PDef.VecZ;
          var a = vz.AngleTo(d1.PDef.VecZ);
          var xfm1 = Matrix3.Rotation(line.Start,line.End, a);
          Point3 pl1 = org1*xfm1;
          var xfm2 = Matrix3.Rotation(line.Start,line.End, a-Math.PI);
          Point3 pl2 = org1*xfm2;
          if (pl2.DistTo(d0.PDef.Org) < pl1.DistTo(d0.PDef.Org))
          {
            pl1 = pl2;
            a-= Math.PI;
          }

          // The arc runs through the origin turned by half and three quarters of the angle, ending
          // in the reference plane.
          var xfm3 = Matrix3.Rotation(line.Start,line.End, a*0.5);
          var xfm4 = Matrix3.Rotation(line.Start,line.End, a*0.75);
          var mid = org1 * xfm3;
          var mid2= org1 * xfm4;
          CoordSystem cplane = new CoordSystem(pl1,d0.PDef.VecX,d0.PDef.VecY);
          DrawCSBox(cplane);
          using (new LuxNoHLR(ELayer.Drawing))
          {
            // Any exception here skips the arc and the angle text.
            try
            {
              Lux.Draw(EDraw.Dashed1,new Arc3(org1,mid,mid2,pl1).Discretize());
              Text(0, EGTag.Angle,(Math.Abs(a).R2D().ToS(2)+"°"));
            }
            catch
            {
              
            }
          }
        }
      }
    }
  }


  /// <summary>
  /// Bend view: pose at the current step's turn angle within the op's start and end angles, times
  /// the part's simulation transform. Fold view: fold pose to the machine frame times the step's
  /// part shift. Other views use identity.
  /// </summary>
  private Matrix3 GetBendXfm(E3Thick ent)
  {
    switch (mView)
    {
      case EPartView.BendOp:
        BendTech bt = mModel.Owner.BendTech;
        var pose = bt.SimOp.GetPoseSheet(bt.SimStep.TurnAngle(bt.Frame.Lie)
          .LieOn(bt.SimOp.StartTurnAngle,bt.SimOp.EndTurnAngle));

        return pose[ent].Xfm * bt.PartSimXfm;
      case EPartView.FoldOp:
        FoldTech ft = mModel.Owner.FoldTech;
        FSimFrame fsf = ft.SimFrame;
        Flux.Internal.FoldStep step = fsf.Step;
        FoldOp foldOp = step.Op;
        var posef = foldOp.GetPoseSheet(step. FoldLie(fsf.Lie));

        return posef[ent].XfmToMC * step.PartShiftEx(fsf.Lie);
    }      

    return Matrix3.Identity;
  }

  /// <summary>
  /// Square of half-side 20 * mScale, spanned by the frame's X and Y axes around its origin.
  /// </summary>
  private void DrawCSBox(CoordSystem cs)
  {
    Point3 o = cs.Org;
    const double side = 20;
    double w = side * mScale;
    var vx = cs.VecX * w;
    var vy = cs.VecY * w;
    using (new LuxNoHLR())
    {
      Lux.Draw(EDraw.LineLoop,
        o + vx + vy,
        o + vx - vy,
        o - vx - vy,
        o - vx + vy);
    }
  }
  
  
  protected override void OnDraw()
  {
    if (GLMouse.IsDragging || FX.Simulating) {
      return;
    }

    Lux.Layer = ELayer.Drawing;
    if (!mPickPt.IsNil) {
      Text(0,EGTag.Position, mPickPt.ToS());
    }

    if (mDrag != null) {
      if (mDrag.Plane != null) {
        Text(0, EGTag.Area, mDrag.Plane.OuterArea, UI.UnitScale * UI.UnitScale);
        // The arc radius is shown only while there is no reference.
        if ((mDrag.Arc != null) && (mRef == null)) {
          Text(0, EGTag.Radius, mDrag.Arc.Radius);
        }
      }

      if (mDrag.Flex != null) {
        Text(0, EGTag.Angle,(mDrag.Flex.Spine.Angle.R2D().ToS(2)+"°"));
        Text(0, EGTag.Radius, mDrag.Flex.Spine.Radius);
      }
    }

    DrawBetween(mRef, mDrag);
    // The layer is reset because DrawBetween can leave it on Drawing or Dims.
    Lux.Layer = ELayer.Default;
    ShowPanel();
  }

  

  protected override void GenContent()
  {
  }
}
