/*
 * Builds the property panel, tooltip and viewport handle for one selected backgauge of the
 * simulated bend operation. Make creates it only when no drag is running and the simulated stage
 * is a BendOp. Attaching simulates to the BG motion phase and watches tech properties, so the
 * panel refreshes when another op becomes current. Properties read and write the gauge of the
 * current op or of every multi-selected op, showing NaN where the selected ops differ. Hovering
 * the gauge shows an arrow marker, and a left drag on it starts a BGDragger in a plane chosen from
 * the view direction.
 */
namespace Flux;

[Glob(Draw = true, RedrawOnZoom = true, Mouse = EMouse.Mouse1 | EMouse.Drag1 | EMouse.Move)]
internal class BGGlob : Glob {

   BGGlob(BGSelectProxy bg) : base(bg) {
      mTech = bg.Tech;
      mLastOp = mTech.SimOp;
      mBG = (mProxy = bg).NBG;
      // Multi-stage is assumed when the second or third retract segment is longer than 0.001 or
      // the first has any X or Z part, anything beyond a plain Y pullback.
      if (mTech.HasBGTrajectory) {
         Vector3f[] ret = BGPos.Retract;
         if (ret[1].Length > 0.001 || ret[2].Length > 0.001) mBGMultistage = true;
         if (!ret[0].X.IsZero() || !ret[0].Z.IsZero()) mBGMultistage = true;
      }
      // Die height at creation; Z is shown and entered relative to it.
      mZRef = mLastOp.DieHeight;
   }

   public static BGGlob Make(BGSelectProxy bg) {
      if (GLMouse.IsDragging) return null;
      if (bg.Tech.SimStage is BendOp) return new BGGlob(bg);
      return null;
   }

   public override void GetUI(List<GElement> set) {
      var mc = mTech.BMachine;
      // Stroke limits in panel terms: Z is lowered by the die height to match BGZ, and X is
      // shifted by the NC X centre below to match Pos.
      var r = mc.Gauges[mBG].Stroke + Geo.V3(0, 0, -mZRef);
      var names = mc.ABGAxisNames;

      Header(ESRow.Gauge.XL());
      double ncxc = mTech.BMachine.NCXCenter;
      Choices(EGTag.Gauge, nameof(NGauge), nameof(CGauges), false, false, 467);
      set.Add(new GTextBox(names[0], EGTag.BGPosX, this, nameof(BGX), r.XMin + ncxc, r.XMax + ncxc, 1) { NoGang = true, NanOK = true });

      var descY = new GTextBox(names[1], EGTag.BGPosY, this, nameof(BGY), r.YMin, r.YMax, 1) { NanOK = true }; //not NoGang
      set.Add(descY);

      if (mc.BGSystem == BendMachine.EBGSystem.Combi && mBG == 1) Button(EGTag.BGAlign, BGAlign);

      set.Add(new GTextBox(names[2], EGTag.BGPosZ, this, nameof(BGZ), r.ZMin, r.ZMax, 1) { NanOK = true });
      if (mTech.MultiSel == null) Choices(EGTag.BGSurface, nameof(NSurface), nameof(Surfaces), false, false, 468);
      // The single pullback limit is the stroke's Y maximum minus the shown Y.
      if (!mBGMultistage) Number(EGTag.BGPullback, nameof(Pullback), 0, r.YMax - BGY, 1, -1).NanOK = true;
      else {
         EGTag tagPullback = mc.BGSystem == BendMachine.EBGSystem.Modular ? EGTag.BGPullback1A : EGTag.BGPullback1;
         Text(tagPullback, nameof(Pullback1));
         Text(EGTag.BGPullback2, nameof(Pullback2));
         Text(EGTag.BGPullback3, nameof(Pullback3));
      }
      if (mTech.HasBGTrajectory) {
         CheckBox(EGTag.BGMultiStage, nameof(MultiStage));
      }
      if (mTech.Robotic) {
         CheckBox(EGTag.InsertFirst2, nameof(InsertFirst), 4247);
         CheckBox(EGTag.ZBeforeX, nameof(ZBeforeX), 4246);
      }
      Button(EGTag.BGAutoPlace, AutoPlace, 469);
      if (!Op.IsLastOp) Button(EGTag.CopyBG, CopyToNext, 4719);
      if (!mTech.Robotic) Button(EGTag.BGFlipPart, FlipPart, 470);
      if (mTech.BMachine.HasBGVariants) Choices(EGTag.BGVariant, nameof(NBGVariant), nameof(BGVariants), true);
      if (BA.DeveloperMC) {
         Button("Edge Levels", DumpEdgeLevels);
      }
      if (BA.DeveloperMC || (Experimental.MCAnalysis)) {
         set.Add(new GCheckBox("Surfaces", false, b => ShowBGSurfs = b) { Developer = BA.DeveloperMC });
      }
      if (mTech.Ops.Count > 1 && mTech.MultiSel == null) {
         Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => NextBend(-1));
         Navigate(GNavigate.EDir.Next, EGTag.Next, () => NextBend(+1));
      }
   }

   public override void GetTips(List<GElement> set) {
      var mc = mTech.BMachine;
      string[] names = mc.ABGAxisNames;
      Header(EGTag.Gauge.XL() + " " + (mBG + 1));
      Infos(names[0], BGX, names[1], BGY, names[2], BGZ);
      int nsurf = BGPos.NSurface;

      List<string> surfnames = mTech.GetBGSurfNames(mBG).ToList();
      // A surface index outside the name list shows as unknown.
      Info("Surf".XL(465), IntExtensions.Between(nsurf, 0, surfnames.Count - 1) ? surfnames[nsurf] : "Unknown".XL(452));
      if (Op.BGTrajectorySteps <= 1) Info(EGTag.BGPullback, Pullback.ToS(1)); else Infos(
         mc.BGSystem == BendMachine.EBGSystem.Modular ? EGTag.BGPullback1A : EGTag.BGPullback1, Op.GetBGRetractStr(mBG, 0),
         EGTag.BGPullback2, Op.GetBGRetractStr(mBG, 1),
         EGTag.BGPullback3, Op.GetBGRetractStr(mBG, 2)
      );
   }

   protected override void OnAttach() {
      var p = mTech.SimStep.Phase;
      // Phases strictly between Unknown and BGMotion are kept; any other phase is re-simulated to
      // the start of BG motion.
      if (p <= EBPhase.Unknown || p >= EBPhase.BGMotion) mTech.SimulateTo(EBPhase.BGMotion, 0);
      mTech.PWatch(OnTechPropChanged);
   }
   protected override void OnDetach() => mTech.PUnwatch(OnTechPropChanged);

   [Length]
   double BGX { get => Pos.X.Round(3); set { SetPos(Geo.P3(value, Pos.Y, Pos.Z)); DataToScreen(EGTag.BGPosX, EGTag.BGSurface); } }
   [Length]
   double BGY { get => Pos.Y.Round(3); set { SetPos(Geo.P3(Pos.X, value, Pos.Z)); DataToScreen(EGTag.BGPosY, EGTag.BGPullback, EGTag.BGSurface); } }
   /// <summary>
   /// Die height 100 and world Z 150 show as 50; entering 60 stores 160.
   /// </summary>
   [Length]
   double BGZ { get => (Pos.Z - mZRef).Round(3); set { SetPos(Geo.P3(Pos.X, Pos.Y, value + mZRef)); DataToScreen(EGTag.BGPosZ, EGTag.BGSurface); } }

   BGPos BGPos => Op.Gauges[mBG];
   /// <summary>
   /// Choosing another gauge replaces the selection with a proxy for that gauge rather than
   /// changing this panel.
   /// </summary>
   int NGauge { get => mBG; set { if (value == mBG) return;  BHub.Selection= new BGSelectProxy(mTech, value); } }
   string[] CGauges => IntExtensions.Generate((int)mTech.BMachine.BGCount, n => System.Convert.ToString(n + 1)).ToArray();
   bool MultiStage { get => mBGMultistage; set { mBGMultistage = value; if (!value) BGPos.SetPullback(BGPos.Pullback, false); Refresh(); } }
   /// <summary>
   /// Gives gauge 1 the Y of gauge 0, keeping its X and Z; the button appears only for gauge 1 on
   /// combi systems.
   /// </summary>
   void BGAlign() {
      Vector3 v0 = Op.Gauges[0].Vec, v1 = Op.Gauges[1].Vec;
      Op.Gauges[1].Set(Geo.V3(v1.X, v0.Y, v1.Z), double.NaN, false);
      Op.BGAdjusted = true;
      mTech.CodeDirty = true;
      mPlacer = null;
      DataToScreen(EGTag.BGPosY);
   }
   bool InsertFirst { get => Op.InsertBeforeBG; set { Op.SetInsertBeforeBG(value, true); DataToScreen(EGTag.ZBeforeX); } }

   int NSurface {
      // -1 while the gauge is not engaged, so no surface shows as chosen.
      get => BGPos.IsEngaged ? BGPos.NSurface : -1;
      set {
         if (value == NSurface) return;
         // Picking a surface auto-places only this gauge on it, ignoring the die safety Y; failure
         // only emits a warning.
         var placer = new BGPlacer(mTech, false) { IgnoreDieSafetyY = true };
         if (placer.AutoPlaceOne(Op, mBG, value)) mTech.CodeDirty = true;
         else FX.Out(EOut.Warning, 466);
         mPlacer = null;
         Glob.Refresh();
      }
   }
   string[] Surfaces => mTech.GetBGSurfNames(mBG).ToArray();
   /// <summary>
   /// IndexOf gives -1 when the current variant is not in the filtered list.
   /// </summary>
   int NBGVariant { get => EBGVariants.IndexOf(mBG == 0 ? mTech.BG1Variant : mTech.BG2Variant); set { if (mBG == 0) mTech.BG1Variant = EBGVariants[value]; else mTech.BG2Variant = EBGVariants[value]; Refresh(); } }
   string[] BGVariants => EBGVariants.Select(a => a.XL()).ToArray();

   List<EBGVariant> EBGVariants {
      get {
         var l = new List<EBGVariant> { EBGVariant.Standard };
         // Besides Standard, gauge 0 lists variants whose names end in 'L' and gauge 1 the rest,
         // each only if the simulated mechanism tree holds a node with that name, compared
         // case-insensitively.
         foreach (EBGVariant v in Enum.GetValues(typeof(EBGVariant))) {
            if (v != EBGVariant.Standard && v.ToString().EndsWith('L') == (mBG == 0) && mTech.SimMechanism.DeepEnumTree.Any(a => a.Name.EqualsIC(v.ToString()))) l.Add(v);
         }
         return l;
      }
   }

   bool ShowBGSurfs { set { mShowBGSurfs = value; Redraw(); } }

   [Length]
   double Pullback {
      get {
         // With a multi-selection the value turns NaN once any op differs, which leaves the field
         // blank.
         double v = BGPos.Pullback.Y;
         if (mTech.MultiSel != null) foreach (var op in mTech.MultiSel) {
               double d = op.Gauges[mBG].Pullback.Y;
               if (!v.EQ(d)) v = double.NaN;
            }
         return v;
      }

      set {
         if (value.IsNaN()) return;
         var ops = mTech.MultiSel ?? [Op];
         // When the machine moves gauge Y together, every gauge gets the pullback, otherwise only
         // this one. The cap uses this gauge's stroke and shown Y: YMax 600 and Y 450 turn an
         // entry of 200 into 150.
         foreach (var op in ops) foreach (int i in op.Gauges.Length) if (mTech.BMachine.BGYTogether || i == mBG) {
                  var r = mTech.BMachine.Gauges[mBG].Stroke + Geo.V3(0, 0, -mZRef);
                  op.Gauges[i].SetPullback(new Vector3f(0, value.Clamp(0, r.YMax - BGY), 0), false);
               }
         mTech.CodeDirty = true;
      }
   }
   string Pullback1 { get => GetPullback(0); set => SetPullback(0, value); }
   string Pullback2 { get => GetPullback(1); set => SetPullback(1, value); }
   string Pullback3 { get => GetPullback(2); set => SetPullback(2, value); }
   string GetPullback(int idx) => Op.GetBGRetractStr(mBG, idx);
   void SetPullback(int idx, string value) { Op.SetBGRetractStr(mBG, idx, value); Redraw(); }


   void CopyToNext() {
      var next = Op.NextOp;
      foreach (var nbg in Op.Gauges.Indices()) {
         // X is carried over in world coordinates while the next op keeps its own Y and Z; gauge X
         // 100 at mapping X 0 becomes 80 on a next op with mapping X 20.
         Point3 ptOld = Op.MappingPt + Op.Gauges[nbg].Vec;
         Point3 ptNew = next.MappingPt + next.Gauges[nbg].Vec;
         var ptTarget = new Point3(ptOld.X, ptNew.Y, ptNew.Z);
         next.Gauges[nbg].Set(ptTarget - next.MappingPt, double.NaN);
      }
      NextBend(1);
   }

   bool DrawTrajectory { get => mDrawTrajectory; set { if (mDrawTrajectory == value) return; mDrawTrajectory = value; Redraw(); } }
   Point3 PtArrow { get => mptArrow; set { if (mptArrow.IsNil && value.IsNil) return; if (mptArrow.EQ(value)) return; mptArrow = value; Redraw(); } }
   bool ZBeforeX { get => Op.BGSideThenFront; set { Op.BGSideThenFront = value; mTech.Cell.CodeDirty(); } }

   void AutoPlace() {
      // A multi-selection places each op with one new placer. A single op without a cached placer
      // is placed fresh, and other non-skipped ops with a BG stroke error are repositioned. With a
      // cached placer the parameterless AutoPlace runs again, and a false result restarts with a
      // new placer on the current op. Failed placements send the gauges to rest.
      if (mTech.MultiSel != null) {
         mPlacer = new BGPlacer(mTech, false);
         foreach (var op in mTech.MultiSel) {
            if (!mPlacer.AutoPlace(op)) op.RestGauges();
         }
      } else if (mPlacer == null) {
         mPlacer = new BGPlacer(mTech, false);
         if (!mPlacer.AutoPlace(Op)) Op.RestGauges();
         mTech.Ops.Where(a => a != Op && !a.IsSkipped && a.ErrBGStroke).ForEach(a => a.DoPositionGauges(null));
      } else if (!mPlacer.AutoPlace()) {
         mPlacer = new BGPlacer(mTech, false);
         if (!mPlacer.AutoPlace(Op)) Op.RestGauges();
      }
      DataToScreen(EGTag.All);
      mTech.CodeDirty = true;
   }

   /// <summary>
   /// Opens two edge-level drawings: one from a default placer, one with quadrant, all-sharp-site
   /// and all-flex-edge options set.
   /// </summary>
   void DumpEdgeLevels() {
      var placer = new BGPlacer(mTech, false) { Op = Op };
      placer.GetDebugEdgeLevels().ForEach(a => Hub.Edit(new Part { Dwg = a, Info = { Name = "Edge level" } }));
      placer = new BGPlacer(mTech, false) { AllowQuadrant = true, AllSharpSites = true, Op = Op, ConsiderAllFlexEdges = true };
      placer.GetDebugEdgeLevels().ForEach(a => Hub.Edit(new Part { Dwg = a, Info = { Name = "Edge level advanced" } }));
   }


   void FlipPart() {
      foreach (var op in mTech.MultiSel ?? [Op]) {
         // Z bends that are not asymmetric toggle their rotation instead of the flip, then each op
         // is re-placed.
         if (op.IsZBend && !op.IsAssymetric) op.IsZBendRotated ^= true; else op.IsFlipped ^= true;
         mPlacer = new BGPlacer(mTech, false);
         if (!mPlacer.AutoPlace(op)) op.RestGauges();
      }
      DataToScreen(EGTag.All);
      mTech.CodeDirty = true;
   }

   void NextBend(int n) => mTech.SimOp = mTech.Ops.Mod(Op.SeqNo + n);

   void OnTechPropChanged(object sender, EProp prop) {
      // Only a change of current op refreshes the panel and drops the cached placer.
      if (prop == EProp.SimStep && Op != mLastOp) {
         mLastOp = Op;
         Glob.Refresh();
         mPlacer = null;
      }
   }

   void SetPos(Point3 ptnew) {
      var ops = mTech.MultiSel ?? [Op];
      foreach (var op in ops) op.SetBGPos(mBG, ptnew);
      mPlacer = null;
   }

   /// <summary>
   /// World position with the NC X centre added to X, and NaN on each axis where selected ops
   /// disagree.
   /// </summary>
   Point3 Pos {
      get {
         var v = BGPos.Vec;
         if (mTech.MultiSel != null) foreach (var op in mTech.MultiSel) {
               var a = op.Gauges[mBG];
               if (!v.X.EQ(a.Vec.X)) v.X = double.NaN;
               if (!v.Y.EQ(a.Vec.Y)) v.Y = double.NaN;
               if (!v.Z.EQ(a.Vec.Z)) v.Z = double.NaN;
            }
         return Op.MappingPt + v + Geo.V3(mTech.BMachine.NCXCenter, 0, 0);
      }
   }
   BendOp Op => mTech.SimOp;
   /// <summary>
   /// Drag plane axes and the clamp-snap flag, set in OnDraw from the view direction and used when
   /// a drag starts.
   /// </summary>
   Vector3 mVecX, mVecY;
   bool mClampSnap;


   readonly BendTech mTech;
   readonly int mBG;
   Point3 mptArrow = Point3.Nil;
   readonly double mZRef;
   bool mShowBGSurfs;
   bool mDrawTrajectory;
   /// <summary>
   /// Placer kept between AutoPlace clicks; edits and a change of current op clear it, so the next
   /// click starts afresh.
   /// </summary>
   BGPlacer mPlacer;
   BendOp mLastOp;
   bool mBGMultistage;
   readonly BGSelectProxy mProxy;


   public override void OnDraw() {
      if (!PtArrow.IsNil) {
         var ray = Lux.GetRay();
         Vector3 v = (ray.End - ray.Start).Normalized();
         v = new Vector3(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
         mClampSnap = false;
         mVecX = Vector3.XAxis;
         mVecY = Vector3.YAxis;
         // Looking mostly along Y drags in the X-Z plane, mostly along X in the Y-Z plane;
         // otherwise the X-Y plane is used, and only then are clamp points snapped.
         if (v.Y > 0.85) mVecY = Vector3.ZAxis;
         else if (v.X > 0.85) { mVecX = Vector3.YAxis; mVecY = Vector3.ZAxis; } else mClampSnap = true;

         Lux.Layer = ELayer.Top;
         var cs = new CoordSystem(PtArrow, mVecX, mVecY);
         Lux.DrawMarker(EMarker2D.CircleH, cs, 10 / Lux.UIScene.PixelsPerMM, false);
         Lux.Layer = 0;

      }
     if (mShowBGSurfs) {
         var mc = mTech.BMachine;
         Lux.Color = Color32.Yellow;
         Lux.ColorStencil = true;
         for (int n = 0; n < mTech.BGSurfaces[mBG].Length; ++n) {
            var mesh = mTech.BGSurfaces[mBG][n].Collider.ToMesh();
            // Colliders are drawn at the gauge's world position, Pos without the NC X centre; the
            // circles mark that position and the origin shifted the same way.
            mesh.Xform(Matrix3.Translation((Vector3)(Pos + Geo.V3(-mc.NCXCenter, 0, 0))));
            mesh.Wireframe = true;
            Lux.DrawMesh(mesh);
         }
         Lux.Color = Color32.Orange;
         Lux.DrawBillboardCircle(Pos + Geo.P3(-mc.NCXCenter, 0, 0), 10);
         Lux.DrawBillboardCircle(Geo.P3(-mc.NCXCenter, 0, 0), 10);
         Lux.ColorStencil = false;
         Lux.Layer = 0;
      }

      if (DrawTrajectory) {
         var gauge = Op.Gauges[mBG];
         Point3 o = Op.MappingPt + gauge.Vec;
         Point3 s1 = o + gauge.Retract[0];
         Point3 s2 = s1 + gauge.Retract[1];
         Point3 en = s2 + gauge.Retract[2];
         Lux.Layer = ELayer.Top;
         Lux.Draw(EDraw.Polyline, new Point3[] { o, s1, s2, en });
      }
   }

   public override void OnFocused(GElement elem) {
      // Focusing a pullback field simulates BG motion to the fraction that stage reaches:
      // Pullback2 with three steps goes to 2/3. Other fields go to 0 and hide the trajectory.
      int steps = Math.Max(Op.BGTrajectorySteps, 1);
      var (frac, trajectory) = elem.Tag switch {
         EGTag.BGPullback => (1d, true),
         EGTag.BGPullback1 or EGTag.BGPullback2A => (1d / steps, true),
         EGTag.BGPullback2 => (2d / steps, true),
         EGTag.BGPullback3 => (3d / steps, true),
         _ => (0d, false),
      };
      DrawTrajectory = trajectory;
      mTech.SimulateTo(EBPhase.BGMotion, frac.Clamp());
   }

   public override void OnMouseOverVM(EMouse em) {
      // No picking during a drag; the marker is hidden unless the picked model belongs to this
      // gauge's selection proxy.
      var pd = GLMouse.IsDragging ? null : Lux.Pick();
      if (pd?.VModel is not MechanismVM mvm || mvm.Obj.SelectionProxy != mProxy) { PtArrow = Point3.Nil; return; }
      if (em == EMouse.Drag1) {
         Point3 zpoint = pd.PtWorld;
         // The plane passes through the picked point and is spanned by the axes chosen in the last
         // OnDraw.
         PlaneDef pdef = new PlaneDef(zpoint, zpoint + mVecX, zpoint + mVecY);
         new BGDragger(mLastOp, mBG, pdef, mClampSnap, Glob.Refresh);
         PtArrow = Point3.Nil;
      } else {
         Point3 ptUp = mLastOp.MappingPt + BGPos.Vec;
         // Otherwise the arrow sits beside the gauge: 40 sideways (sign by gauge), 200 in Y and 25
         // in Z.
         PtArrow = ptUp + Geo.V3(mBG == 0 ? 40 : -40, 200, 25);
      }
   }
}
