/*
 * Interactive cell object for adjusting where a gripper holds the part. It sorts the current
 * simulation stage into pickup, regrip or bend operation, simulates to one frame of that stage,
 * and caches the resulting robot pose. The X/Y/Z position properties read the offset between the
 * holding and tip origins from that pose. Writes are applied as a translation of the grip source's
 * hold transform, and the frame is then simulated again. Drawing, redraws and gripper switching
 * all act on the shared tech and cell objects.
 */
using System.Collections.Generic;

namespace Flux {
  [Glob(Draw = true)]
  class BGripperGlob : BCellGlob {

    /// <summary>
    /// The pose is computed on first read by GotoFrame. If the stage is none of pickup, regrip or
    /// bend operation, GotoFrame returns early and this stays null.
    /// </summary>
    protected BRobotPose RobotPose {
      get {
        if (mRobotPose == null) GotoFrame();
        return mRobotPose;
      }
    }
    BRobotPose mRobotPose;
    protected E3Plane TargetPlane {
      get => mTargetPlane;
      set => BA.Set(ref mTargetPlane, value, Redraw);
    }
    E3Plane mTargetPlane;


    protected PickAPlane mPicker;
    protected readonly BCComponent mComponent;
    protected readonly BCPickup mPickup;
    protected readonly BCRegrip mRegrip;
    protected readonly BendOp mOp;

    bool mInited;

    /// <summary>
    /// A deposit stage is treated as the cell's pickup, so edits made during a deposit go to that
    /// pickup's grip.
    /// </summary>
    protected BGripperGlob(BCComponent comp)
    : base(comp.Owner, comp) {
      mPickup = mTech.SimStage as BCPickup;
      mRegrip = mTech.SimStage as BCRegrip;
      mOp = mTech.SimStage as BendOp;
      if (mTech.SimStage is BCDeposit)
        mPickup = mCell.Pickup;
      mComponent = comp;
    }

    /// <summary>
    /// Grip source in priority order: regrip stage, pickup, the bend operation's embedded regrip,
    /// then the operation's own grip source.
    /// </summary>
    protected IGripSource GripSrc => mRegrip ?? mPickup ?? mOp.EmbedRegrip ?? (IGripSource)mOp.GripSource;

    protected CoordSystem GripperCS {
      get => GripSrc.GripperHoldXfm.ToCS();
      set {
        GripSrc.GripperHoldXfm = Matrix3.To(ref value);
        Redraw();
        mCell.Redraw();
      }
    }

    /// <summary>
    /// The getter rounds the tip offset to one decimal. The setter moves by the difference, e.g. an
    /// offset of 12.3 set to 15 shifts by 2.7 along the adjusted X direction.
    /// </summary>
    protected double XPosition {
      get => GetPartToTip().X.Round(1);
      set => SetPartToTip(Vector3.XAxis, value - XPosition);
    }

    protected double YPosition {
      get => GetPartToTip().Y.Round(1);
      set => SetPartToTip(Vector3.YAxis, value - YPosition);
    }

    protected double ZPosition {
      get => GetPartToTip().Z.Round(1);
      set => SetPartToTip(Vector3.ZAxis, value - ZPosition);
    }

    /// <summary>
    /// Picks a phase and time per stage kind. A jaw pickup uses the start of closing, and a vacuum
    /// pickup uses just after finish begins.
    /// </summary>
    protected void GotoFrame() {
      EBPhase phase;
      double time;
      var jawGripper = mComponent.Item is BJawGrip;
      var simStage = mTech.SimStage;
      if (mPickup != null) {
        if (jawGripper) { time = 0; phase = EBPhase.PkpClosing; }
        else { time = 0.0001; phase = EBPhase.PkpFinish; }
      }
      else if (mRegrip != null || (mOp?.RegripDuringBend ?? false)) {
        time = 1; phase = EBPhase.RgpRating;
        // If the stage has no rating step, it falls back to the phase of its last step.
        if (simStage[phase] == null) phase = simStage.Steps[^1].Phase;
      }
      else if (mOp != null) {
        // Bend operations prefer the end of start-rotate, then just after bary begins, then the
        // start of return.
        if (mOp[EBPhase.OpStartRotate] != null) { time = 0.9999; phase = EBPhase.OpStartRotate; }
        else if (mOp[EBPhase.OpBary] != null) { time = 0.0001; phase = EBPhase.OpBary; }
        else { phase = EBPhase.OpReturn; time = 0; }
      }
      else return;

      mTech.SimulateTo(mTech.SimStage, phase, time);
      mRobotPose = mTech.SimStep.RobotPose(mTech.Frame.Lie);
      mCell.Redraw();
      // Set only after a simulation has run, so Sheet changes arriving earlier leave the selection
      // alone.
      mInited = true;
    }

    protected override void OnDetach() {
      StopPicking();
      base.OnDetach();
    }

    public override void OnDraw() {
      mTech.DrawPlaneMarker(mTargetPlane);
      // Reading RobotPose here may run a simulation on the first draw.
      BCellUtil.DrawShiftVector(RobotPose.HoldingCS, RobotPose.TipCS);
    }

    protected override void OnTechPropChanged(object sender, EProp prop) {
      base.OnTechPropChanged(sender, prop);
      switch (prop) {
        case EProp.Frame:
          Redraw();
          break;
        case EProp.Sheet:
          if (mInited) BHub.ClearSelection();
          break;
      }
    }

    protected void StopPicking() {
      if (mPicker != null) {
        mPicker.Dispose();
        mPicker = null;
      }
    }

    /// <summary>
    /// Forces exactly one grip kind and drops the stored jaw flag and every operation's gripper
    /// arguments. It then reruns automatic tooling under a temporary punch view.
    /// </summary>
    protected void SwitchGripper(bool jaw) {

      using (new PartEditor.TmpSkin(EPartView.Punch)) {
        mTech.Cell = null;
        mTech.Cell.ForceJawGrip = jaw;
        mTech.Cell.ForceVacuumGrip = !jaw;
        mTech.Owner.Info.Dict.Remove("JAWGRIPPER");
        mTech.Ops.ForEach(a => a.GripperArgs = default);
        mTech.Cell.Computer.AutoTool(false, true);
        BHub.ClearSelection();
      }
    }


    private Vector3 GetPartToTip() {
      var robotPose = RobotPose;
      // The offset is the tip origin minus the holding origin, in the coordinates of the pose's
      // systems.
      return robotPose.TipCS.Org - robotPose.HoldingCS.Org;
    }
    private void SetPartToTip(Vector3 direction, double shift) {
      var matrix = Matrix3.Translation(RobotPose.GetGripperAdjustDir(direction) * shift);
      GripSrc.GripperHoldXfm *= matrix;
      // Re-simulates so that RobotPose reflects the new hold transform before the grip plane is
      // normalized against it.
      GotoFrame();
      if (GripSrc.NormalizeGripPlane(RobotPose)) {
        // Fix for the case where BJClamp is clamping on the sides of the part.
        if (mCell.Gripper is BJawGrip jg) {
          // Walks the stages after this grip source, up to and including the next stage that is
          // itself a grip source.
          foreach (var op in mTech.Stages.After((IBSimStage)GripSrc)) {
            if (op is BendOp bndOp) {
              var plane = bndOp.GripperXfmAtInsert * bndOp.GripperPlane.ToHandleCS * bndOp.ZeroPoseSheet[(E3Thick)bndOp.GripperPlane].XfmToMC;
              // A gripper plane origin with Y above 15 in machine coordinates, on a jaw gripper
              // whose neck is not fixed, flips that bend with the punch.
              if (plane.Org.Y > 15 && !jg.IsNeckFixed)
                bndOp.DoFlipWithPunch();
            }
            if (op is IGripSource) break;
          }
        }
        Glob.Refresh();
      }
      Redraw();
      mCell.Redraw();
    }

  }
}
