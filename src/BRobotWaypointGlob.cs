/*
 * Shows and edits the robot waypoint of the current simulation step in the part editor's waypoint
 * view. InitStep reads the tech's frame and loads the stage, step, end pose and a working
 * BWaypoint. UI setters change that waypoint, and Update stores it in the stage's Waypoints,
 * dirties stages, points the frame at that step and calls InitStep again. Frame changes made here
 * run under mDontClose, so OnTechPropChanged reloads only when the frame moves to another stage
 * from outside. OnDraw draws the previous, current and next poses and the interpolated paths
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {
  [GlobAttribute(Draw = true)]
  class BRobotWaypointGlob : BCellGlob {
    /// <summary>
    /// Scale between Lie and the Simulate slider: Lie runs from 0 to 2, so the slider runs from 0
    /// to 1000, and Lie 1.25 shows as 625.
    /// </summary>
    const int kALie = 500;

    enum EInterp {
      Linear,
      Axis
    }
    /// <summary>
    /// Order matches the Modes strings, since mnMode is the combo index. GripPt and WristPt both
    /// show position, pitch and roll boxes; Axes shows the raw axis boxes.
    /// </summary>
    enum EWPMode {
      GripPt,
      WristPt,
      Axes
    }

    /// <summary>
    /// Set to true through PropMemo while this glob changes mTech.Frame itself, so
    /// OnTechPropChanged does not reload.
    /// </summary>
    protected bool mDontClose;
    /// <summary>
    /// Static, so the chosen mode carries over to later instances.
    /// </summary>
    protected static int mnMode;
    protected IBSimStep mStep;
    protected IBSimStage mStage;
    protected SFrame mFrame;
    protected BRobotPose mPose;
    /// <summary>
    /// Working copy of the current step's waypoint. Update writes it back into mStage.Waypoints
    /// under its Phase.
    /// </summary>
    protected BWaypoint mWay;
    /// <summary>
    /// Added to X values for display and subtracted again before storing, as in RegripL and
    /// Position.
    /// </summary>
    readonly double mNCXCenter;

    string[] Modes = "GripPt WristPt Axes".XLSplit();
    string[] Interps = "Linear Axis".XLSplit();
    /// <summary>
    /// Index order matches sTolerances, which maps each choice to a stored value.
    /// </summary>
    string[] RTolerances = "RTolerance1 RTolerance2 RTolerance3 RTolerance4 RTolerance5 RTolerance6".XLSplit();

    BRobotWaypointGlob(BCellTech cell, BRobotRailProxy proxy)
      : base(cell, proxy) {
      mNCXCenter = mTech.BMachine.NCXCenter;
      // An instance built only for tooltip picking does not load step state, so mStep, mStage and
      // mWay stay null.
      if (!Hub.PickingForTooltip)
        InitStep();
    }

    /// <summary>
    /// Returns null unless the current part editor shows the Waypoints skin and its part has a
    /// cell.
    /// </summary>
    public static Glob Make(BRobotRailProxy proxy) {
      PartEditor P = PartEditor.Current;
      if (P != null && P.Skin == EPartView.Waypoints && P.Part.BendTech.Cell != null)
        return new BRobotWaypointGlob(P.Part.BendTech.Cell, proxy);
      return null;
    }

    protected override void OnTechPropChanged(object sender, EProp prop) {
      // Reacts only to frame changes that reach a different stage and were not made by this glob.
      if (prop == EProp.Frame && mTech.SimStage != mStage && !mDontClose) {
        Refresh();
        InitStep();
        Redraw();
      }
    }

    protected override void OnDetach() {
      base.OnDetach();
      // Clears the deposit index that InitStep sets to 0 for deposit stages.
      mCell.DepositSimIndex = -1;
    }

    public override void OnDraw() {
      // draw robot axes
      DrawBuffer bc;
      bc.Owner = this;
      // Lie 1 of the following step, which may be the first step of the next stage. At the last
      // step of the last stage NextFrame returns the same step.
      var Frame = NextFrame(mFrame, 1);

      var P0 = mStep.RobotPose(0);               // previous destination
      var P1 = mStep.RobotPose(1);               // our destination
      var P2 = mTech.Stages[Frame.Stage].Steps[Frame.Step].RobotPose(1);  // next destination

      // A single list is shared by both curves. BuildPath clears it, so each curve is drawn before
      // the next one is built.
      bc.pts = new List<Point3>();
      using (new LuxNoHLR()) {
        Lux.Color = Color32.Yellow;
        DrawPose(P0, ref bc);
        DrawPose(P1, ref bc);
        DrawPose(P2, ref bc);
        // The segment colour follows the destination pose: white when it uses linear kinematics,
        // yellow otherwise.
        Lux.Color = P1.Kinematic == EKinematic.Linear ? Color32.White : Color32.Yellow;
        BuildPath(P0, P1, ref bc);
        Lux.Draw(EDraw.Curve, bc.pts);
        Lux.Color = P2.Kinematic == EKinematic.Linear ? Color32.White : Color32.Yellow;
        BuildPath(P1, P2, ref bc);
        Lux.Draw(EDraw.Curve, bc.pts);
      }
    }

    void SetStep(int n) {
      var Frame = mTech.Frame;
      n = n.Clamp(0, mStage.Steps.Length - 1);
      // Lie 1 places the frame at the end of the chosen step, where its waypoint is reached.
      mTech.Frame = new SFrame(Frame.Stage, n, 1);
      InitStep();
      Glob.DataToScreen(EGTag.All);
      EnableStuff();
      Redraw();
    }

    void EnableStuff() {
      var none = !mStep.Phase.CanWaypoint();
      var axes = Mode == EWPMode.WristPt || Mode == EWPMode.GripPt ? new EGTag[] { 
        EGTag.ZandX, EGTag.YPosition, EGTag.ZPosition, EGTag.RPitchRoll, EGTag.RRoll
      } : new EGTag[] { 
        EGTag.RobotX, EGTag.RobotA, EGTag.RobotB, EGTag.RobotC, EGTag.RobotD
      };
      // Position boxes or axis boxes, whichever the mode shows, are enabled only when the step's
      // phase accepts a waypoint.
      axes.ForEach(a => Glob.Enable(a, !none));

      var nextstep = mTech.GetNextStep(mStage, mStep);
      var nonext = nextstep == null || !nextstep.Phase.CanWaypoint();
      // Inserting needs both this step and the next one to accept waypoints.
      Glob.Enable(EGTag.InsertWaypoint, !none && !nonext);

      // The regrip boxes are locked while this waypoint's phase holds the regrip part.
      var noregrip = mWay.Phase.HoldingRegripPart(mStage);
      new EGTag[] { EGTag.RegripL, EGTag.RegripR }.ForEach(a => Glob.Enable(a, !noregrip));

      Glob.Enable(EGTag.RemoveWaypoint, mStep.Phase.IsCustom());
      Glob.Enable(EGTag.ResetWaypoints, mStage.Waypoints.Count > 0);
    }

    public override void GetTips(List<GElement> set) {
      if (BA.DeveloperMC) {
        set.Add(new GHeader("Developer".XL()));
        var f = mTech.Frame;
        var step = mTech.SimStep;
        var pose = step.RobotPose(f.Lie);
        GInfo.Multiple(set, "WristPos", pose.WristPt.Round(1), "WristMinY", ((BCellTech)mTech.Cell).WristMaxY,
        "X,A,B,C,D", pose.Axes.Select(a => a.Round(1)).ToCSV(", ", "'"));
      }
    }

    public override void GetUI(List<GElement> set) {
      set.Add(new GHeader("WAYPOINTS - ".XL() + mTech.SimStageTag));

      // step slider
      set.Add(new GSlider(null, EGTag.Phase, 0, mStage.Steps.Length - 1, mStage.Steps.IndexOf(mStep), (t, n) => SetStep(n.RoundN())));

      // step name
      set.Add(new GLabel(EGTag.Name, this, "StepName") { Tiny = true });

      // main ui
      set.Add(new GChoices(EGTag.WPMode, this, "NMode", "Modes") { WideCombo = true });
      var none = !mStep.Phase.CanWaypoint();
      var nextstep = mTech.GetNextStep(mStage, mStep);
      var nonext = nextstep == null || !nextstep.Phase.CanWaypoint();
      var r = mCell.AxisLimits;
      // Axis 0 limits are shifted by the machine centre, so the X box bounds match the shifted X
      // value on display.
      var rx = r[0].Translated(mTech.BMachine.NCXCenter);
      if (Mode == EWPMode.WristPt || Mode == EWPMode.GripPt) {
        set.Add(new GTextBox(EGTag.ZandX, this, "XPosition", rx.Min, rx.Max, 10) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(",", EGTag.YPosition, this, "YPosition", -6000, 1500, 1) { Decimals = 1, Disabled = none, RightHalf = true });
        set.Add(new GTextBox(EGTag.ZPosition, this, "ZPosition", -3300, 2800, 1) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(EGTag.RPitchRoll, this, "Pitch", -180, 180, 1) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(",", EGTag.RRoll, this, "Roll", -360, 360, 1) { Decimals = 1, Disabled = none, RightHalf = true });
      } else {
        set.Add(new GTextBox(EGTag.RobotX, this, "RobotX", rx.Min, rx.Max, 10) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(EGTag.RobotA, this, "RobotA", r[1].Min, r[1].Max, 1) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(EGTag.RobotB, this, "RobotB", r[2].Min, r[2].Max, 1) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(EGTag.RobotC, this, "RobotC", r[3].Min, r[3].Max, 1) { Decimals = 1, Disabled = none });
        set.Add(new GTextBox(EGTag.RobotD, this, "RobotD", r[4].Min, r[4].Max, 1) { Decimals = 1, Disabled = none });
      }

      // Two-way bound to Slide, so dragging moves the frame through this step and into the next
      // one.
      set.Add(new GSlider(null, EGTag.Simulate, 0, 1000, Slide, (e, b) => Slide = b));

      if (mStage is BendOp)
        set.Add(MakeHyperlink(mCell, EGTag.RobotBend));

      set.Add(new GExpander(EGTag.Advanced, "RobotWaypoint"));

      set.Add(new GChoices(EGTag.Interpolate, this, "NInterp", "Interps"));
      set.Add(new GChoices(EGTag.RSpeed, this, "RSpeed", "RSpeeds"));
      set.Add(new GChoices(EGTag.RTolerance1, this, "RTolerance", "RTolerances"));

      var nh = mWay.Phase.HoldingRegripPart(mStage);
      // Both regrip bounds come from the station home values shifted by the centre. For example,
      // homes 0 and 3000 with centre 0 give RegripL 0 to 2100 and RegripR 900 to 3000.
      var rr = mCell.RegripStnHome.Select(a => a + mNCXCenter).ToList();
      set.Add(new GTextBox(EGTag.RegripL, this, "RegripL", rr[0], rr[1] - 900, 10) { Decimals = 0, Disabled = nh });
      set.Add(new GTextBox(",", EGTag.RegripR, this, "RegripR", rr[0] + 900, rr[1], 10) { Decimals = 0, RightHalf = true, Disabled = nh });

      set.Add(new GButton(EGTag.InsertWaypoint, InsertWaypoint) { Disabled = none || nonext, ToolTip = "RInsert" });
      set.Add(new GButton(EGTag.RemoveWaypoint, RemoveWaypoint) { Disabled = !mStep.Phase.IsCustom(), ToolTip = "RRemove", RightHalf = true });
      set.Add(new GButton(EGTag.ResetWaypoints, ResetWaypoints) { Disabled = mStage.Waypoints.Count == 0, ToolTip="RResetTips" });

      set.Add(new GEndExpander(EGTag.RAdvanced));

      set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoStep(-1)));
      set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.Next, () => GotoStep(1)));
      AddNavCurrentStage(set, GNavigate.EDir.Down);
    }

    /// <summary>
    /// Shown in centre-shifted machine X and stored unshifted as a float.
    /// </summary>
    double RegripL {
      get { return mWay.RegripL + mNCXCenter; }
      set {
        mWay.RegripL = (float)(value - mNCXCenter);
        Update();
      }
    }

    double RegripR {
      get { return mWay.RegripR + mNCXCenter; }
      set {
        mWay.RegripR = (float)(value - mNCXCenter);
        Update();
      }
    }

    // ui
    string StepName => mStep.Phase.IsCustom() ? mStage.Waypoints[mStep.Phase].DisplayPhase : mStep.Phase.XL();
    /// <summary>
    /// The getter adds 1 when the simulated step is no longer mStep, meaning playback has passed
    /// into the following step. The setter clamps to just inside 0 to 2: 0.6 stays in mFrame's
    /// step, and 1.25 becomes the next step at lie 0.25.
    /// </summary>
    double Lie {
      get {
        var lie = mTech.Frame.Lie;
        if (mTech.SimStep != mStep)
          lie += 1;
        return lie;
      }
      set {
        var lie = value.Clamp(0.0001, 1.9999);
        using (new PropMemo(this, nameof(mDontClose), true))
          if (lie <= 1)
            mTech.Frame = new SFrame(mFrame.Stage, mFrame.Step, lie);
          else
            mTech.Frame = NextFrame(mFrame, lie - 1);
      }
    }

    double Slide {
      get { return Lie * kALie; }
      set { Lie = value / kALie; }
    }

    /// <summary>
    /// Steps back one step, crossing to the last step of the previous stage. At the very first step
    /// the same step is returned with the new lie.
    /// </summary>
    SFrame PrevFrame(SFrame frame, double lie) {
      var si = frame.Stage;
      var ki = frame.Step;
      if (ki > 0)
        ki--;
      else if (si > 0)
        ki = mTech.Stages[--si].Steps.Length - 1;
      return new SFrame(si, ki, lie);
    }

    /// <summary>
    /// Steps forward one step, crossing to step 0 of the next stage. At the very last step the same
    /// step is returned.
    /// </summary>
    SFrame NextFrame(SFrame frame, double lie) {
      var si = frame.Stage;
      var ki = frame.Step;
      var stages = mTech.Stages;
      if (ki < stages[si].Steps.Length - 1) {
        ki++;
      } else if (si < stages.Length - 1) {
        si++;
        ki = 0;
      }
      return new SFrame(si, ki, lie);
    }

    /// <summary>
    /// A delta of -1 goes back and any other non-zero delta goes forward. A delta of 0 only reloads
    /// from the frame set by the caller.
    /// </summary>
    void GotoStep(int delta) {
      using (new PropMemo(this, nameof(mDontClose), true)) {
        if (delta != 0)
          mTech.Frame = delta == -1 ? PrevFrame(mFrame, 1) : NextFrame(mFrame, 1);
        Refresh();
        InitStep();
        Redraw();
      }
    }

    void InitStep() {
      mFrame = mTech.Frame;
      // Lie 0 lies at the start of a step, so the frame moves to the end of the previous step and
      // mStep becomes the step whose waypoint ends there. At step 0 the lie is nudged to 0.01 and
      // the frame stays in this stage.
      if (mFrame.Lie.EQ(0f)) {
        if (mFrame.Step == 0)
          mTech.Frame = mFrame = new SFrame(mFrame.Stage, mFrame.Step, 0.01);
        else
          mTech.Frame = mFrame = PrevFrame(mFrame, 1);
      }
      mStage = mTech.Stages[mFrame.Stage];
      if (mStage is BCDeposit)
        mCell.DepositSimIndex = 0;

      // patch waypoint phases
      foreach (var item in mStage.Waypoints)
        item.Value.Phase = item.Key;

      // refresh data
      mStep = mTech.SimStep;
      mPose = mStep.RobotPose(1);

      // For a custom step, Anchor and Delta are copied from the stored waypoint so that later
      // edits keep its place in the anchor's sequence.
      mWay = new BWaypoint(mStage, mStep);
      if (mStep.Phase.IsCustom()) {
        var existing = mStage.Waypoints[mStep.Phase];
        mWay.Anchor = existing.Anchor;
        mWay.Delta = existing.Delta;
      }
    }

    EWPMode Mode => (EWPMode)mnMode;
    /// <summary>
    /// Refresh rebuilds the UI, swapping the position boxes and the axis boxes.
    /// </summary>
    int NMode { get => mnMode; set { mnMode = value; Refresh(); } }
    int NInterp { get => (int)mWay.Kinematic; set { mWay.Kinematic = (EKinematic)value; Update(); Redraw(); } }
    /// <summary>
    /// Dirties the following stage, if there is one, so that it recomputes from this stage's end
    /// state.
    /// </summary>
    void DirtyNext() {
      var i = mStage.Index;
      if (i < mTech.Stages.Length - 1)
        mTech.Stages[i + 1].IDirty(EBInput.StagesDirty);
    }
    /// <summary>
    /// Editing the final step also dirties the next stage. The frame is then moved to the edited
    /// step at lie 1 by its phase, and InitStep reloads mStep and mPose from the recomputed stage.
    /// </summary>
    void Update() {
      //refresh waypoints
      mStage.Waypoints[mWay.Phase] = mWay; mStage.IDirty(EBInput.StagesDirty);
      // refresh step
      if (mStage.Steps.Final().Phase == mStep.Phase)
        DirtyNext();
      var i = mTech.Stages.IndexOf(mStage);
      var k = mStage.Steps.IndexOf(a => a.Phase == mWay.Phase);
      mTech.Frame = new SFrame(i, k, 1);
      InitStep();
      // refresh ui
      Redraw();
      mCell.Redraw();
      Glob.DataToScreen(EGTag.Simulate);
    }

    int RSpeed {
      // The combo index runs opposite to the stored speed: index 0 is speed 5, and index 2 is
      // speed 3.
      get { return 5 - mWay.Speed; }
      set { mWay.Speed = 5 - value; }
    }
    string[] RSpeeds => "RSpeed1 RSpeed2 RSpeed3 RSpeed4 RSpeed5 RSpeed6".XLSplit();
    static int[] sTolerances = new[] { 25, 24, 23, 22, 21, 0 };
    int RTolerance {
      // A tolerance that is not in the table shows as index 2, which is 23.
      get { var n = sTolerances.IndexOf(mWay.Tolerance); return n >= 0 ? n : 2; }
      set { mWay.Tolerance = sTolerances[value]; }
    }

    Point3 Position {
      get {
        // GripPt mode edits the tip point.
        var pos = Mode == EWPMode.WristPt ? mPose.WristPt : mPose.TipPt;
        return pos + Geo.V3(mNCXCenter, 0, 0); //correct for the machine center when displaying
      }
      set {
        // Moves of less than 1 are ignored, so writing back a rounded displayed value does not
        // create an edit.
        if ((value - Position).Length >= 1) {
          mWay.CopyAxesFrom(mPose.WithWCS(mWay.WCS //Take our current WCS
            + (value - Position))); //Shift it to place a point at the correct location, but don't alter the orientation
          Update();
        }
      }
    }
    /// <summary>
    /// Each coordinate setter rebuilds the point from the other two current coordinates.
    /// </summary>
    double XPosition { get => Position.X; set => Position = Geo.P3(value, YPosition, ZPosition); }
    double YPosition { get => Position.Y; set => Position = Geo.P3(XPosition, value, ZPosition); }
    double ZPosition { get => Position.Z; set => Position = Geo.P3(XPosition, YPosition, value); }

    double Pitch {
      get {
        var vz = mWay.WCS.VecZ;
        // calculations are for Z in lookbox CS but returned value is in machine CS
        var degreesFromUp = 90 - Math.Atan2(vz.Z, vz.Y).R2D();
        if (degreesFromUp < -180.001)
          degreesFromUp += 360;
        else if (degreesFromUp > 180.001)
          degreesFromUp -= 360;
        return degreesFromUp;
      }
      set {
        // Changes within 1 degree are ignored. Otherwise the WCS turns about the X axis through
        // the wrist or tip origin by the difference.
        if (!Pitch.EQ(value, 1)) {
          var delta = (Pitch - value).D2R();
          var cs = Mode == EWPMode.WristPt ? mPose.WristCS : mPose.TipCS;
          mWay.CopyAxesFrom(mPose.WithWCS(mWay.WCS * Matrix3.Rotation(cs.Org, Vector3.XAxis, delta)));
          Update();
        }
      }
    }

    /// <summary>
    /// Roll is axis D, so it edits the same value as the RobotD box.
    /// </summary>
    double Roll { get => RobotD; set => RobotD = value; }

    double RobotX { get => GetAxis(0); set => SetAxis(0, value); }
    double RobotA { get => GetAxis(1); set => SetAxis(1, value); }
    double RobotB { get => GetAxis(2); set => SetAxis(2, value); }
    double RobotC { get => GetAxis(3); set => SetAxis(3, value); }
    double RobotD { get => GetAxis(4); set => SetAxis(4, value); }

    double GetAxis(int n) {
      return mPose.Axes[n];
    }

    void SetAxis(int n, double value) {
      // ToArray copies the axes, so the edit does not touch mPose until Update reloads it.
      var axes = mPose.Axes.ToArray();
      // Changes within 0.1 are ignored.
      if (!axes[n].EQ(value, 0.1)) {
        axes[n] = value;
        mWay.CopyAxesFrom(mPose.WithAxes(axes));
        Update();
      }
    }

    /// <summary>
    /// Does nothing unless the current step's phase is a stored waypoint key. Removing a waypoint
    /// returns the frame to its anchor step.
    /// </summary>
    void RemoveWaypoint() {
      var waypoints = mStage.Waypoints;
      if (!waypoints.ContainsKey(mStep.Phase))
        return;

      var anchor = mStep.Phase;
      if (anchor.IsCustom())
        anchor = waypoints[anchor].Anchor;

      var set = waypoints.Values.Where(a => a.Anchor == anchor).ToList();
      // Closes the gap in the anchor's sequence: with deltas 1, 2 and 3, removing 2 turns 3 into
      // 2.
      set.Where(a => a.Delta > mWay.Delta).ForEach(a => a.Delta--);

      mStage.Waypoints.Remove(mStep.Phase);
      mStage.IDirty(EBInput.StagesDirty);
      DirtyNext();

      mTech.Frame = new SFrame(mStage, anchor, 1);
      GotoStep(0);
    }

    /// <summary>
    /// Clears every waypoint of the stage, not only those under this anchor, and then returns to
    /// the anchor step.
    /// </summary>
    void ResetWaypoints() {
      var anchor = mStep.Phase;
      if (anchor.IsCustom())
        anchor = mStage.Waypoints[anchor].Anchor;

      mStage.Waypoints.Clear();
      mStage.IDirty(EBInput.StagesDirty);
      DirtyNext();

      mTech.Frame = new SFrame(mStage, anchor, 1);
      GotoStep(0);
    }

    /// <summary>
    /// Reuses mWay, which holds the current pose, as the new waypoint under the first phase from
    /// Q401 upward that is not yet a key.
    /// </summary>
    void InsertWaypoint() {
      var newphase = EBPhase.None;
      var anchor = mStep.Phase;
      var waypoints = mStage.Waypoints;
      if (anchor.IsCustom())
        anchor = waypoints[anchor].Anchor;

      for (var p = EBPhase.Q401; p <= EBPhase.Q420; p++)
        if (!waypoints.ContainsKey(p)) {
          newphase = p;
          break;
        }
      if (newphase == EBPhase.None) {
        FX.Out(EOut.Display, "TooManyWaypoints".XL());
        return;
      }
      var set = waypoints.Values.Where(a => a.Anchor == anchor).ToList();
      // On a built-in step the new waypoint gets delta 1. After a custom positive delta d it gets
      // d+1, and a negative delta is kept as it is.
      var delta = mStep.Phase.IsCustom() ? waypoints[mStep.Phase].Delta : (short)0;
      mWay.Phase = newphase;
      mWay.Anchor = anchor;
      if (delta == 0) {
        mWay.Delta = 1;
      } else if (delta > 0) {
        mWay.Delta = ++delta;
      } else if (delta < 0) {
        mWay.Delta = delta;
      }
      // Makes room for the new waypoint: with siblings at 1 and 2 and the current at 1, the new
      // one takes 2 and the old 2 becomes 3.
      set.Where(a => a.Delta >= mWay.Delta).ForEach(a => a.Delta++);
      Update();
      Refresh();
    }

    /// <summary>
    /// Samples 21 poses at t = 0, 0.05 and so on up to 1, passing one seed pose by ref through
    /// every sample. It collects wrist points in WristPt mode and tip points otherwise.
    /// </summary>
    void BuildPath(BRobotPose pos0, BRobotPose pos1, ref DrawBuffer bc) {
      bc.pts.Clear();
      var kinank = new BRobotPose(mStep.Op, EGripStage.Initial);
      for (int i = 0; i <= 20; i++) {
        var a = pos0.Interpolate(pos1, i / 20.0, ref kinank);
        if (Mode == EWPMode.WristPt)
          bc.pts.Add(a.WristPt);
        else
          bc.pts.Add(a.TipPt);
      }
    }

    /// <summary>
    /// Marks the pose's frame with its origin, a point 100 along its X axis and a point 40 along
    /// its Y axis.
    /// </summary>
    void DrawPose(BRobotPose pose, ref DrawBuffer bc) {
      var pts = new List<Point3>();
      var cs = Mode == EWPMode.WristPt ? pose.WristCS : pose.TipCS;
      pts.Add(cs.Org); pts.Add(cs.Org + cs.VecX * 100); pts.Add(cs.Org + cs.VecY * 40);
      Lux.Draw(EDraw.Quads, pts);
    }

    struct DrawBuffer {
      public List<Point3> pts;
      public BRobotWaypointGlob Owner;
    }
  }
}
