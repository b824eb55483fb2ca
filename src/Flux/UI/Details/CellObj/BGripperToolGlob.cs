/*
 * Settings panel and request flow for a suction-cup gripper produced through GripperTool. The
 * panel chooses a gripper type, cup family and cup size. RequestGripper and GripperDesigner each
 * show a progress window that runs Do on a background task to build and query a GripperTool. On
 * return the result is applied either as a named gripper (Auto) or as multi-gripper arm arguments
 * plus cup settings. RedoGripper then discards stored gripper positions and reruns tooling.
 * mUseDesigner must be set before the window opens, because Do reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux {

  [Glob]
  class BGripperToolGlob : BCellGlob {

    GripperTool gt;

    protected BCComponent mComp;
    protected BCupGrip mGrip;
    /// <summary>
    /// When true, Do sends the current gripper's zip package; otherwise it sends an empty string.
    /// </summary>
    protected readonly bool mEdit;
    protected readonly BCPickup mPickup;
    protected readonly BCRegrip mRegrip;
    protected readonly BendOp mOp;

    string mTempName;

    bool mUseDesigner;

    EBGripperType mGripperType = EBGripperType.Auto;
    string mCupFamily = "SAXM";
    string mCupDiameter = "auto";
    bool mGripperToolRegrip = true;

    /// <summary>
    /// The cast throws if the component's item is not a cup gripper. A deposit stage takes the
    /// cell's pickup as its pickup.
    /// </summary>
    private BGripperToolGlob(BCComponent comp, bool edit = false)
    : base(comp.Owner, comp) {
      mGrip = (BCupGrip)(mComp = comp).Item;
      mTech = mComp.Owner.Tech;
      mPickup = mTech.SimStage as BCPickup;
      mRegrip = mTech.SimStage as BCRegrip;
      mOp = mTech.SimStage as BendOp;
      mEdit = edit;
      if (mTech.SimStage is BCDeposit)
        mPickup = mCell.Pickup;
      if (mGrip.Name.Contains("MultigripperS"))
        mGripperType = EBGripperType.MultiGripperS;
      else if (mGrip.Name.Contains("MultigripperM"))
        mGripperType = EBGripperType.MultiGripperM;
      // Multi-grippers drop the third supported family, leaving the first two.
      if (mGripperType == EBGripperType.MultiGripperM
        || mGripperType == EBGripperType.MultiGripperS)
        mSupportedCupFamilies = mSupportedCupFamilies.RemoveAt(2);
    }

    public static BGripperToolGlob Make(GripperTool.Proxy proxy) {
      return new BGripperToolGlob(proxy.Comp);
    }

    public static void GripperDesigner(BCComponent comp, bool edit = false) {
      new BGripperToolGlob(comp, edit).GripperDesigner();
    }

    /// <summary>
    /// The name field appears only in Auto mode, because only SetGripper installs a gripper chosen
    /// by the tool.
    /// </summary>
    public override void GetUI(List<GElement> set) {
      Header(EGTag.GripperTool);
      Choices(EGTag.GripperType, nameof(GripperType), nameof(GripperTypes), true);
      Choices(EGTag.SuctionCups, nameof(CupFamily), nameof(CupFamilies), true);
      Choices(EGTag.CupSize, nameof(CupDiameter),   nameof(CupDiameters),    true);
      CheckBox(EGTag.AllowRegrip, nameof(mGripperToolRegrip));
      if (mGripperType == EBGripperType.Auto)
        Text(EGTag.Name, nameof(mTempName));
      Button(EGTag.Request, RequestGripper);
      Navigate(GNavigate.EDir.Down, EGTag.EditGripper, mComp);
    }

    /// <summary>
    /// Multi-gripper names offer their own type first, with Auto as the alternative. Any other name
    /// offers Auto only.
    /// </summary>
    EBGripperType[] GripperTypes {
      get {
        if (mGrip.Name.Contains("MultigripperS"))
          return new[] { EBGripperType.MultiGripperS, EBGripperType.Auto };
        if (mGrip.Name.Contains("MultigripperM"))
          return new[] { EBGripperType.MultiGripperM, EBGripperType.Auto };
        else
          return new[] { EBGripperType.Auto };
      }
    }
    int GripperType {
      get => Array.IndexOf(GripperTypes, mGripperType);
      set { mGripperType = GripperTypes[value]; Glob.Refresh(); }
    }
    string[] mSupportedCupFamilies = { "SAXM", "SAB", "SAF" };
    /// <summary>
    /// Family is the run of leading letters of each cup name, excluding names containing "Ind".
    /// Only families still in the supported list are kept.
    /// </summary>
    string[] CupFamilies => BSuctionCup.All
      .Where(a => !a.Name.Contains("Ind")).Select(a => new String(a.Name.TakeWhile(char.IsLetter).ToArray()))
      .Distinct().Where(f => mSupportedCupFamilies.Contains(f))
      .ToArray();
    int CupFamily {
      get => CupFamilies.IndexOf(mCupFamily);
      set { mCupFamily = CupFamilies[value]; Glob.Refresh(); }
    }
    /// <summary>
    /// Strips the family from matching cup names and adds "auto". The list is ordered by the digits
    /// each entry contains. "auto" has no digits, so it scores -1 and sorts first.
    /// </summary>
    string[] CupDiameters => BSuctionCup.All
      .Where(a => a.Name.Contains(mCupFamily)).Select(a => $"{a.Name.Replace(mCupFamily, "")}")
      .Distinct().Append("auto")
      .OrderBy(x => int.TryParse(new string(x.Where(char.IsDigit).ToArray()), out var result) ? result : -1)
      .ToArray();
    int CupDiameter {
      get => CupDiameters.IndexOf(mCupDiameter);
      set => mCupDiameter = CupDiameters[value];
    }

    protected IGripSource GripSrc => mRegrip ?? mPickup ?? mOp.EmbedRegrip ?? (IGripSource)mOp.GripSource;
    /// <summary>
    /// The getter is the Atan2 heading of the gripper's X axis.
    /// </summary>
    double Angle {
      get {
        var axis = GripperCS.VecX;
        return Math.Atan2(axis.Y, axis.X);
      }
      set {
        // The offset between this gripper's footprint midpoint and the pickup config's footprint
        // midpoint. The frame is translated by it before the rotation and back after, so the turn
        // happens around that offset point.
        Vector2 shift = mGrip.FPBound.Midpoint - ((BCupGripConfig)mCell.Pickup.GripConfig).FPBound.Midpoint;
        var cs = GripperCS;
        var C = cs.VecZ;
        cs *= Matrix3.Translation(-shift * Matrix3.To(ref cs));
        cs.VecX = Vector3.XAxis.Rotate(EAxis.Z, value);
        // Y is rebuilt from the original Z and the new X, so the frame stays consistent after X is
        // replaced.
        cs.VecY = C * cs.VecX;
        cs *= Matrix3.Translation(shift * Matrix3.To(ref cs));
        GripperCS = cs;
      }
    }
    protected CoordSystem GripperCS {
      get => GripSrc.GripperHoldXfm.ToCS();
      set {
        GripSrc.GripperHoldXfm = Matrix3.To(ref value);
        Redraw();
        mCell.Redraw();
      }
    }
    void GripperDesigner() {
      // Set before the dialog opens because Do, running on the background task, reads it.
      mUseDesigner = true;
      new GripperToolProgressWin(this).ShowDialog();
      // gt stays null if Do never assigned it. A result that is not Ok reports error 8557 and
      // changes nothing.
      if (gt is null) return;

      if (!gt.Ok) {
        FX.Out(EOut.Error, 8557);
        return;
      }

      SetGripper(gt);
      Glob.Refresh();
    }

    void RequestGripper() {
      mUseDesigner = false;
      new GripperToolProgressWin(this).ShowDialog();
      if (gt is null) return;

      if (!gt.Ok) {
        FX.Out(EOut.Error, 8557);
        return;
      }

      switch (mGripperType) {
        case EBGripperType.MultiGripperM:
          SetMultiGripperM(gt); break;
        case EBGripperType.MultiGripperS:
          SetMultiGripperS(gt); break;
        case EBGripperType.Auto:
          SetGripper(gt); break;
      }
      Glob.Refresh();
    }

    internal void Do() {
      int? diameter = default;
      // Non-numeric sizes such as "auto" make Convert throw. The exception is swallowed and
      // diameter stays null.
      try { diameter = Convert.ToInt32(mCupDiameter); } catch { }
      gt = new GripperTool(mTech.Owner, mGripperType, mCupFamily, diameter, mGripperToolRegrip, mTempName, mUseDesigner, mEdit ? mGrip.GetZipPackage() : "");
      gt.Get();
    }

    void SetGripper(GripperTool gt) {
      if (gt.Gripper == null) {
        FX.Out(EOut.Error, 8557);
        return;
      }
      FX.Out(EOut.Info, 8563, gt.Gripper.Name);
      // Stores the cell gripper's config name, or the tool's gripper name when that config is
      // null.
      mTech.Owner.Info.Dict["GRIPPER"] = mCell.GripperBC.Config ?? gt.Gripper.Name;

      RedoGripper(gt.GripperPos);
    }
    private void SetMultiGripperS(GripperTool gt) {

      var posData = gt.MultiPos;
      mTech.Owner.Info.Dict["GRIPPER"] = mCell.GripperBC.Config ?? mGrip.Name;
      Angle = 45;
      double[] args = mComp.Args;
      // Each arm's first value is offset by its own angle. For example, an A value of 50 gives
      // args[1] = 5. args[5] to args[8] take the second components unchanged.
      args[1] = posData.A[0] - 45;
      args[2] = posData.B[0] - 135;
      args[3] = posData.C[0] - 225;
      args[4] = posData.D[0] - 315;
      args[5] = posData.A[1];
      args[6] = posData.B[1];
      args[7] = posData.C[1];
      args[8] = posData.D[1];

      // Without a cup-grip config the method stops here, and RedoGripper is not called.
      if (mTech.Cell.Pickup.GripConfig is not BCupGripConfig grip) return;

      var cups = grip.CupType.ToArray();
      for (int i = 0; i < cups.Length; i++)
        cups[i] = gt.CupName;
      mTech.GripSources.ForEach((a) => { var x = a.GripConfig; });
      GripSrc.GripConfig = (BGripConfig)grip.WithCupTypes(cups);
      RedoGripper(gt.GripperPos, args);
    }
    private void SetMultiGripperM(GripperTool gt) {
      var posData = gt.MultiPos;
      mTech.Owner.Info.Dict["GRIPPER"] = mCell.GripperBC.Config ?? mGrip.Name;

      // The first four entries are component 0 of A1 to D1. The next eight are component 1 of A1,
      // A2, B1, B2 and so on, in that pair order.
      double[] args = new[] {
        posData.A1.Position[0], posData.B1.Position[0], posData.C1.Position[0], posData.D1.Position[0],
        posData.A1.Position[1], posData.A2.Position[1], posData.B1.Position[1], posData.B2.Position[1],
        posData.C1.Position[1], posData.C2.Position[1], posData.D1.Position[1], posData.D2.Position[1]
      };

      if (mTech.Cell.Pickup.GripConfig is not BCupGripConfig grip) return;

      // Cup states use the same A1, A2, … D2 order, with 1 for enabled and 0 for disabled.
      var cupState = grip.CupState.ToArray();
      cupState[0] = posData.A1.Enabled ? 1 : 0;
      cupState[1] = posData.A2.Enabled ? 1 : 0;
      cupState[2] = posData.B1.Enabled ? 1 : 0;
      cupState[3] = posData.B2.Enabled ? 1 : 0;
      cupState[4] = posData.C1.Enabled ? 1 : 0;
      cupState[5] = posData.C2.Enabled ? 1 : 0;
      cupState[6] = posData.D1.Enabled ? 1 : 0;
      cupState[7] = posData.D2.Enabled ? 1 : 0;
      var cups = grip.CupType.ToArray();
      for (int i = 0; i < cups.Length; i++)
        cups[i] = gt.CupName;


      mTech.GripSources.ForEach((a) => { var x = a.GripConfig; });
      GripSrc.GripConfig = (BGripConfig)grip.WithCupTypes(cups);
      
      GripSrc.GripConfig = (BGripConfig)((BCupGripConfig)grip.WithCupTypes(cups)).WithCupState(cupState);
      RedoGripper(gt.GripperPos, args);
    }
    /// <summary>
    /// Clears the stored front and rear gripper positions and the bend memo, then prepares the
    /// model. With args, it writes them, locks the gripper and places it on the blank. Without
    /// args, it resets the cell. Both paths then rerun bend tooling and mark code dirty.
    /// </summary>
    void RedoGripper(List<GripperTool.Response.GTPosition> gripperPos, double[] args = null) {
      mTech.Owner.Info.Dict.Remove("GRIPPERPOSF");
      mTech.Owner.Info.Dict.Remove("GRIPPERPOSR");

      mTech.Owner.BendTechMemo = null;
      mTech.Owner.PrepareToGAPModel();
      if (args != null) {
        mComp.Args = args;
        var expert = new PickupExpert(mTech.Cell);
        mTech.Cell.GripperLocked = true;
        expert.PlaceGripperOnBlank();
      }
      else mTech.Cell = null;
      BendTooler.Process(mTech);
      mTech.PFire(EProp.Packet);
      mTech.CodeDirty = true;
      mTech.Redraw();
    }
  }
}
