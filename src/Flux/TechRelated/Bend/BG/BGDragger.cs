/*
 * Drags one backgauge of a bend operation within a plane. Each pointer move builds a target from
 * the pointer offset and the gauge's starting vector, limits it to the gauge stroke and may snap
 * it to a clamp point or to the other gauge's Y. Set then applies the target, moves a coupled
 * second gauge and runs a gauge crash test. A colliding target is drawn as a ghost while the gauge
 * is bisected back toward the last collision-free position. Finishing restores the original
 * retraction, flags the op as adjusted, calls the supplied callback and records an undo step.
 */
namespace Flux;

[DragOp(Draw = true)]
internal class BGDragger : DragInPlane {
   /// <summary>
   /// Last gauge vector that passed the crash test; it is the fallback when a target collides.
   /// </summary>
   Vector3 mGood;
   readonly BGPos mOld;
   readonly Point3[] mClampPts;
   readonly Point3[] mSnapLine;
   readonly BendOp mOp;
   readonly BendTech mTech;
   readonly BendMachine mMC;
   readonly Action mFinished;
   /// <summary>
   /// Offset of the dragged gauge from the other gauge at drag start, kept when both are selected
   /// so the pair moves rigidly.
   /// </summary>
   readonly Vector3 mDeltaVec;
   readonly bool mDragBoth, mBothSelected;
   /// <summary>
   /// World position of a rejected target, drawn as a ghost by OnDraw; Nil hides it.
   /// </summary>
   Point3 mShadow = Point3.Nil;

   public BGDragger(BendOp op, int nGauge, PlaneDef pdef, bool clampSnap, Action finished) : base(pdef) {
      mMC = (mTech = op.Owner).BMachine;
      mOp = op;
      mOld = op.Gauges[nGauge].Clone();

      var idx = nGauge == 0 ? 1 : 0;
      mDeltaVec = mOp.Gauges[(int)mOld.NBG].Vec - mOp.Gauges[idx].Vec;
      mBothSelected = mTech.SimBGMinder.FingerMechanisms[idx].IsSelected;
      if (mMC.BGSystem == BendMachine.EBGSystem.Combi) {
         // Because && binds tighter than ||, a combi system couples the gauges when gauge 0 is
         // dragged with Y already equal to gauge 1's within 0.001, or whenever both are selected.
         mDragBoth = nGauge == 0 && mOld.Vec.Y.EQ(mOp.Gauges[1].Vec.Y, 0.001) || mBothSelected;
      }
      if (mMC.BGSystem == BendMachine.EBGSystem.LockedCombi) {
         mDragBoth = mBothSelected;
      }
      mFinished = finished;
      var placer = new BGPlacer(mTech, true) { Op = mOp };
      mClampPts = placer.GetClampPoints(nGauge).ToArray();
      if (!clampSnap) mClampPts = [];
      mSnapLine = placer.SnapLines;
      mGood = mOld.Vec;
   }


   protected override void Action(DragOperation.EAct act) {
      Redraw();
      // The target is the pointer's offset from the drag anchor added to the starting gauge
      // vector; tok is the collision-free end of the bisection below.
      Vector3 t = Pt - Anchor + mOld.Vec, tok = mGood;
      int n = mOld.NBG;
      Bound3 vb2 = mOp.GetBGStrokeV(n); //limit to stroke of the participants. Else we risk all kinds of crashes with other gauges
      t = (Vector3)((Point3)t).Clamp(vb2);
      bool clamped = false;
      foreach (Point3 p in mClampPts) {
         // Clamp points are made relative to the op's mapping point; only points inside the stroke
         // count, and the distance uses X and Y only.
         Vector3 vec = p - mOp.MappingPt;
         if (vb2.Contains((Point3)vec)) {
            double dist = Geo.P2(t.X, t.Y).DistTo(Geo.P2(vec.X, vec.Y));
            if (dist < 4 * FX.PickBoxF) {
               t = vec;
               Set(t);
               mShadow = Point3.Nil;
               clamped = true;
               break;
            }
         }
      }
      if (!clamped) {
         // Gauge 1 dragged alone on a combi system takes gauge 0's Y when it is within 3 pick-box
         // widths of it.
         if (mMC.BGSystem == BendMachine.EBGSystem.Combi && mOld.NBG == 1 && !mBothSelected) {
            Vector3 pt1 = mOp.Gauges[0].Vec;
            double d1 = Math.Abs(pt1.Y - t.Y);
            if (d1 < 3 * FX.PickBoxF) t = new Vector3(t.X, pt1.Y, t.Z);
         }
         if (Set(t)) {
            mGood = t;
            mShadow = Point3.Nil;
         } else {
            mShadow = mOp.MappingPt + t;
            // Ten halvings between the last good vector and the target shrink the gap to 1/1024,
            // so a 10 mm jump ends within about 0.01 mm of the collision boundary; each pass moves
            // tok forward and each failure pulls t back.
            for (int n2 = 0; n2 < 10; ++n2) {
               Vector3 mid = (tok + t) / 2;
               if (Set(mid)) mGood = tok = mid; else t = mid;
            }
            if (act == DragOperation.EAct.Finish) {
               // On release the position is nudged 0.15 in Y, and 0.15 down in Z unless the drag
               // plane normal lies within about 26 degrees of the Z axis (|cos| of 0.9 or more),
               // before the snap-line snap.
               mGood.Y += 0.15;
               if (Math.Abs(PDef.Normal.CosineTo(Vector3.ZAxis)) < 0.9) mGood.Z -= 0.15;
               mGood = (Vector3)GetSnapped((Point3)mGood); //Special sharp snap
            }
            // Set leaves the gauge wherever it last tried, so the accepted vector is applied
            // again.
            Set(mGood);
         }
      }
      Hub.Modified(mTech.RepaintFlag);
      if (act == DragOperation.EAct.Finish) {
         mOp.Gauges[(int)mOld.NBG].SetRetraction(mOld.Retract);
         mOp.BGAdjusted = true;
         mFinished();
         Undo.Mark("BG drag".XL(4914));
      }
   }


   public override void OnDraw() {
      if (!mShadow.IsNil) {
         var mech = mTech.SimBGMinder.FingerMechanisms[(int)mOld.NBG];
         Lux.Layer = ELayer.Deco1;
         var offs = Geo.V3(mOld.NBG == 0 ? 300 : -300, -100, -100); //slide to the right
         if (mech.Geometry is FileGeometry fg) offs = -fg.Shift;
         if (mech.Geometry is XExtrudedGeometry xg) offs = -xg.Shift;
         offs += (Vector3)mShadow;
         {
            Vector3f t = (Vector3f)offs;
            foreach (var cmesh in mech.Meshes) Lux.Draw(EDraw.PolylineList, cmesh.GetWires().Select(a => a + t));
         }
      }
   }

   Point3 GetSnapped(Point3 pt) { 
      // A flat surface of this gauge matches a snap line when its centre, with the gauge at pt, is
      // within 0.2 of the line's Y, its X span overlaps the line and its Z range holds the line's
      // first point. The first match shifts pt in Y so the surface centre sits on the line: pt.Y
      // 10 with centre Y 5 gives 15, and a line at 15.1 yields pt.Y 10.1. With no match pt returns
      // unchanged.
      var surflist = mTech.EnumBGSurf(mOp, true).Where(a => a.NBG == mOld.NBG).Select(a => a.Flat).ToList();
      pt += (Vector3)mOp.MappingPt;
      foreach (var surf in surflist) {
         double sx = pt.Y + surf.Cen.Y;
         double sr = pt.X + surf.Cen.X - (surf.DX / 2), sl = sr + surf.DX;
         double tz = pt.Z + surf.Cen.Z, bz = tz + ((BGSurfDef)surf).DZ;
         // Snap lines are read as consecutive start and end point pairs.
         for (int n = 0; n < mSnapLine.Length; n += 2) {
            var pt1 = mSnapLine[n];
            var pt2 = mSnapLine[n + 1];
            if (Math.Abs(sx - pt1.Y) > 0.2) continue;
            if (sr > pt2.X || sl < pt1.X) continue;
            if (pt1.Z < tz || pt1.Z > bz) continue;
            pt.Y = pt1.Y - surf.Cen.Y;
            return pt - (Vector3)mOp.MappingPt;
         }
      }
      pt -= (Vector3)mOp.MappingPt;
      return pt;
   }

   bool Set(Vector3 vec) {
      // On such machines gauge 1 moved alone stays within BGMaxYDiff of gauge 0; a range of -5..5
      // with gauge 0 at Y 100 limits Y to 95..105.
      if (mMC.BGY1NearY2 && mOld.NBG == 1 && !mBothSelected) {
         Vector3 pt1 = mOp.Gauges[0].Vec;
         DRange ra = mMC.BGMaxYDiff.Translated(pt1.Y);
         vec.Y = vec.Y.Clamp(ra.Min, ra.Max);
      }
      mOp.Gauges[(int)mOld.NBG].Set(vec, 999, false);
      // The coupled gauge keeps the starting offset when both are selected, otherwise copies only
      // Y, and is clamped to its own stroke lowered by the die height.
      if (mDragBoth) {
         int n1 = mOld.NBG == 0 ? 1 : 0;
         Vector3 p1 = mOp.Gauges[(int)mOld.NBG].Vec;
         Vector3 p2 = mOp.Gauges[n1].Vec;
         Bound3 bg2 = mMC.Gauges[n1].Stroke + Geo.V3(0, 0, -mOp.DieHeight);
         if (mBothSelected) {
            p2.X = p1.X - mDeltaVec.X;
            p2.Y = p1.Y - mDeltaVec.Y;
            p2.Z = p1.Z - mDeltaVec.Z;
         } else {
            p2.Y = p1.Y;
         }
         p2 = (Vector3)((Point3)p2).Clamp(bg2);
         mOp.Gauges[n1].Set(p2, double.NaN, false);   
      }
      // The test runs on the BG motion frame, or on the ThickSideIn frame when that step does not
      // exist.
      var sf = new SFrame(mOp, EBPhase.BGMotion, 0);
      if(sf.Step == -1) sf = new SFrame(mOp, EBPhase.ThickSideIn, 1); 
      // The flag is read before the test as well as after, so the result is true only when both
      // readings are clear.
      bool state = mTech.CrashState.Gauges[(int)mOld.NBG];
      var tests = NBendCrash.ETest.Gauges;
             
      mTech.Crasher.TestFrameSpecific(sf, mTech.CrashState, tests);
      return !state && !mTech.CrashState.Gauges[(int)mOld.NBG];
   }
}
