/*
 * Supplies the property-panel UI and the interactive drags for bend operations. BendOpGlob wraps
 * one BendOp and its owning BendTech. It lists read-only tips and exposes editable fields whose
 * setters change the op, set the tech's CodeDirty flag and then refresh or redraw. It also offers
 * actions such as flipping, skipping, prebending and adding regrips. BendOpDragger is started from
 * an edit-mode mouse-over and slides the simulated op along X, snapping to mount ends and calling
 * back when finished. BendOpsGlob serves a multi-selection, and BMountDragOpSnap is a base for
 * mount drags that draws a snap marker.
 */
namespace Flux;

[Glob(Draw=true,Mouse=EMouse.Edit)]
public partial class BendOpGlob : Glob
{
  ////////////////////////////////////////////////////////////////////////////////
  //                                  Methods                                  //
  ///////////////////////////////////////////////////////////////////////////////
  public BendOpGlob(BendOp op) : base(op) => mTech=(mOp=op).Owner;

  /// <summary>
  /// Builds candidate regrips for a robotic bend, each pairing a menu tag, a regrip flavor and the
  /// op the regrip attaches to. With check set, it only reports whether any candidate exists. In
  /// testing mode it adds one at this op with the default flavor. Otherwise the user picks from a
  /// menu. Returns true only when a regrip was added, or when candidates exist in check mode.
  /// </summary>
  public static bool AddRegrip(BendOp op,bool check=false) {
    // Null ops, non-robotic techs and ops that already regrip during the bend get no options.
    if (op == null || !op.Tech.Robotic || op.RegripDuringBend) return false;
    var opts = new List<(EGTag Tag,BCRegrip.EFlavor RF,BendOp op)>();
    var usingjawgripper = op.Tech.Cell.UsingJawGripper;
    // Regrips before the bend need a previous op and no neighbouring regrip: the previous stage
    // must be neither a regrip nor a bend that regrips during bending.
    if (!op.IsFirstOp && op.PrevStage is not BCRegrip && (!(op.PrevStage is BendOp preop) || !preop.RegripDuringBend)) {
      // The station flavor is not offered when the cell uses a jaw gripper.
      if (!usingjawgripper) opts.Add((EGTag.AddAtStation,BCRegrip.EFlavor.Station,op));
      opts.Add((EGTag.AddAtClamp,BCRegrip.EFlavor.Clamp,op));
    }
    if (op.PrevStage is not BCRegrip && op.NextStage is not BCRegrip && (!(op.PrevStage is BendOp preop2) || !preop2.RegripDuringBend))
      opts.Add((EGTag.AddDuringBend,BCRegrip.EFlavor.DuringBend,op));
    if (!op.IsLastOp && op.NextStage is not BCRegrip) {
      // Post-bend and second-station options attach to the next op, not to this one.
      opts.Add((EGTag.AddAtPostBend,BCRegrip.EFlavor.PostBend,op.NextOp));
      if (!usingjawgripper) opts.Add((EGTag.AddAtStation2,BCRegrip.EFlavor.Station,op.NextOp));
    }
    if (check) return opts.Count > 0;
    if (BA.Testing) {
      if (opts.Count <= 0) return false;
      op.Tech.Cell.AddRegrip(op,default,true);
      return true;
    }
    // Separator and Cancel carry a null op, so picking either ends at the final return false.
    opts.Add((EGTag.Separator,0,null));
    opts.Add((EGTag.Cancel,0,null));
    var tag = UI.PickOne(opts.Select(a => a.Item1).ToArray());
    // Maps the picked tag back to its tuple. The index is -1 when the pick matches no entry.
    var npick = opts.IndexOf(a => a.Item1 == tag );
    if (npick != -1) {
      var opt = opts[npick];
      if (opt.op != null) {
        var flavor = opt.RF;
        // A during-bend regrip is added as a Clamp regrip. Alignment is skipped only when the cell
        // uses a jaw gripper, and the DuringBend flavor is written back onto the regrip
        // afterwards.
        var doalign = flavor != BCRegrip.EFlavor.DuringBend || !op.Tech.Cell.UsingJawGripper;
        if (flavor == BCRegrip.EFlavor.DuringBend) flavor = BCRegrip.EFlavor.Clamp;
        var rg = op.Tech.Cell.AddRegrip(opt.op,flavor,doalign);
        if (opt.RF == BCRegrip.EFlavor.DuringBend) {
          var pf = op.Tech.Frame;
          rg.Flavor = opt.RF;
          // The frame is set to the current stage with 0.02, then reset by a delayed call to the
          // same stage with 0.01.
          op.Tech.Frame = new SFrame(pf.Stage,0,0.02);
          BA.After(10,() => op.Tech.Frame = new SFrame(pf.Stage,0,0.01));
        }
        BHub.Selection = rg;
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Selects each entity exactly when the op reports it as ground at that index, clearing selection
  /// on all the others.
  /// </summary>
  void ShowGroundPlanes() {
    for (var i=0 ; i < mOp.Tech.Ents.Length ; i++) mOp.Tech.Ents[i].IsSelected = mOp.IsGround(i);
  }

  /// <summary>
  /// Form and flat bends skip the angle, radius, deduction, bump and springback rows.
  /// </summary>
  public override void GetTips(List<GElement> set) {
    var isflatform = mOp.IsFormBend || mOp.IsFlatBend;
    //show bend angle
    var bendangle = (Tau/2 - mOp.EndTurnAngle) * (mOp.Flexes[0].IsMountain? -1 : 1);
    if (!isflatform) Info(EGTag.BendAngle,bendangle);
    //show bend radius
    var actgap = mTech.Owner.Info.IsSrc3D ? mTech.Settings.BendGAP3D : mTech.Settings.BendGAP2D;
    var use3dgap = actgap == Sheaf.EGAPStrategy.Radius;
    // Otherwise a bumped bend shows the op's Radius and other bends show ActualRadius. A NaN
    // radius hides the row.
    var rad = use3dgap ? mOp.Flexes[0].Radius : mOp.IsBumping ? mOp.Radius : mOp.ActualRadius;
    if (rad.IsNaN() == false && !isflatform) Info(EGTag.BendRadius,rad);
    //show bend kind
    if (mOp.Kind != EBendKind.Bend) Info(EGTag.BendType,mOp.Kind.XL());
    //show sequencing data
    if (mOp.PostBend is {} postbend) Info(EGTag.Postbend,263.XL(postbend.SeqNo+1));
    if (mOp.Prebend is {} prebend) Info(EGTag.Prebend,263.XL(prebend.SeqNo+1));
    //show bend length, or total length and spans
    if(!mOp.IsFormBend) {
      // A single unmerged span shows the deforming length. Several spans show the full span length
      // plus each span as a list, with 3 decimals in inches and 2 otherwise.
      if (mOp.UnmergedXSpans.Length == 1) Info(EGTag.BendLength,(mOp.DeformingLength * UI.UnitScale).ToS(2));
      else {
        Info(EGTag.TotalLength,(mOp.XFullSpan.Length * UI.UnitScale).ToS(2));
        var unitscale = UI.UnitScale;
        var udc = UI.Inch ? 3 : 2;
        Info(EGTag.Spans,mOp.UnmergedXSpans.Select(a => (unitscale * a.Length).ToS(udc)).ToCSV(",","'"));
      }
    }
    //show deduction amount
    if (!isflatform) {
      if (!mOp.IsFlatPreBend) {
        var ded = use3dgap ? mOp.Flexes[0].Deduction : mOp.Deduction;
        // Z-bends double the deduction, so 1.5 becomes 3.0.
        if (mOp.IsZBend) ded *= 2;
        var dedtxt = (ded * UI.UnitScale).ToS((int)FX.Env.UIDecimals);
        // DIN and custom deductions get a label appended; DIN wins when both flags are set.
        if (mOp.DINDeduction || mOp.CustomDeduction) dedtxt = (ded * UI.UnitScale).ToS((int)FX.Env.UIDecimals) + (mOp.DINDeduction ? " (DIN)" : " (Custom)");
        Info(EGTag.BendDeduction, dedtxt);
      }
      //show bump data for bends that are not hems
      if (!mOp.IsHem) {
        // Step length is flat width divided by steps; for example, 60 over 3 steps gives 20.
        if (IsBumping) {Info(EGTag.BumpSteps,mOp.BumpSteps); Info(EGTag.BumpStepLength,mOp.FlatWidth/mOp.BumpSteps);}
        //show sprngback for bend
        Info(EGTag.Springback, mOp.Springback.R2D());
      }
    }
    //show press force
    Info(EGTag.PressForce,UI.ToS((object)mOp.BendingForce,UI.GetScale(ESemantics.Force),0) + " " + UI.GetUnitLegend(ESemantics.Force));
    //show I-axis position
    if (mOp.IAxisPosition.IsZero() == false) Info(EGTag.IAxisPosition,mOp.IAxisPosition);
    //some tool info
    var utooldie = mOp.UsedDie;
    var utoolpunch = mOp.UsedPunch;
    if (utoolpunch != null) Info(EGTag.BPunch,utoolpunch.Name);
    if (utooldie != null) Info(EGTag.BDie,utooldie.Name);
    //some comments
    if (!mOp.Comments.IsBlank()) Info(EGTag.Comments,mOp.Comments);
    var sdie = mOp.SuggestedDie;
    var spunch = mOp.SuggestedPunch;
    // A suggested die matching the used die, or a suggested punch matching any mounted punch, is
    // blanked. Only differing suggestions then appear under the separator.
    if (utooldie != null && !sdie.IsBlank() && utooldie.NameMatch(sdie)) sdie = "";
    if (mOp.PunchMounts.Length > 0 && !spunch.IsBlank() && mOp.PunchMounts.Any(a => a.Tool.NameMatch(spunch))) spunch = "";
    if (!spunch.IsBlank() || !sdie.IsBlank()) {
      //show some suggested tool names
      Separator(EGTag.None);
      if (!sdie.IsBlank()) Info(EGTag.SuggestedDie,sdie);
      if (!spunch.IsBlank()) Info(EGTag.SuggestedPunch,spunch);
    }
    //show special bend data
    if (BA.DeveloperMC) {
      Separator(EGTag.None);
      Info("UID",mOp.UID);
      Info("SetupID",mOp.Setup?.UID);
      if (mTech.Robotic) {
        Info("GripperPlane",mOp.GripperPlane);
        Info("GripperXfm",mOp.GripperHoldXfm.ToCS());
        Info("GripperArgs",mOp.GripperArgs.ToCSV(",","'"));
        Info("GripSide",mOp.NeedsFlipGrip ? "White" : "Green");
        Info("Extraction",mOp.Routing.Out);
      }
    }
  }

  protected override void OnAttach()
  {
    // Attach and detach must stay paired, so the watcher is removed exactly once.
    mTech.PWatch(OnTechPropChanged);
  }

  protected override void OnDetach()
  {
    mTech.PUnwatch(OnTechPropChanged);
    // The Deduction getter is read and its value discarded.
    _ = mOp.Deduction;
  }

  /// <summary>
  /// Hovering the position row turns on the span lines drawn in OnDraw; hovering any other element
  /// turns them off.
  /// </summary>
  public override void OnMouseOverGElem(GElement elem) => ShowOpPosition=elem.Tag==EGTag.BendOpPosition;

  public override void OnMouseOverVM(EMouse em) {
    if (em == EMouse.Edit) {
      var pd = Lux.Pick();
      // Picking a plane or flex starts a dragger anchored at the picked world point, which
      // refreshes this glob when finished.
      if (pd?.VModel is E3PlaneVM or E3FlexVM) new BendOpDragger(mTech,pd.PtWorld,Refresh);
    }
  }

  public override void OnFocused(GElement elem) {
    if(elem.Tag == EGTag.PrebendAngle) {
      // Focusing the prebend angle field simulates the tech to the pre phase.
      mTech.SimulateTo(EBPhase.Pre,1);
    }
  }
  ////////////////////////////////////////////////////////////////////////////////

  public override void OnDraw() {
    if (mShowOpPosition) {
      // Each span contributes its Min and Max. Each is drawn as a line across Y from -200 to 200,
      // at the mapping point shifted by that X.
      var xspansx = mOp.XSpans.SelectMany(a => new[] { a.Min , a.Max });
      foreach (var x in xspansx) {
        var ept = mOp.MappingPt.Move(x,0,0);
        var lpts = Geo.P3(ept.X,-200,ept.Z,ept.X,200,ept.Z);
        Lux.Draw(EDraw.Line,lpts);
      }
    }
  }

  ////////////////////////////////////////////////////////////////////////////////
  //                                 UI Fields                                  //
  ///////////////////////////////////////////////////////////////////////////////

  bool Coining
  {
    get => mOp.IsCoining;
    set
    {
      mOp.Kind = value ? EBendKind.Coin : EBendKind.Bend;
      mTech.CodeDirty=true; //refresh project so that interference gets run again
    }
  }

  string BumpStepLength => (mOp.FlatWidth/mOp.BumpSteps).ToS(2);

  public double BumpSteps
  {
    get => mOp.BumpSteps;
    set {
      var orig = mOp.BumpSteps;
      // Rounds to the nearest integer and clamps to 3..99, so 2.6 becomes 3 and 150 becomes 99.
      // Only a real change marks code dirty, but the step-length row is always refreshed.
      var nset = ((int)(value+0.5)).Clamp(3,99);
      if (orig != nset) {
        mOp.BumpSteps = nset;
        mTech.CodeDirty=true;
      }
      DataToScreen(EGTag.BumpStepLength);
    }
  }

  public bool IsBumping{
    get => mOp.IsBumping;
    set {
      // Flag, locks and the sequencing pass run inside the defer scope, so tech notifications are
      // held until the scope ends.
      using(new DeferTechNotify(mTech)) {
        mOp.IsBumping = value;
        mOp.IsBumpingLocked = true;
        mTech.IsSequenceLocked = true; //an attempt to lock the bump bend after its manually set
        mTech.Owner.DoBendTooling(EDoFlags.Sequence);
      }
      mTech.CodeDirty=true;
      Refresh();
    }
  }

  int NStation {
    get {
    var n = mOp.NStation;
    // Reports -1 when the setup has at most one station group and the op has a positive punch/die
    // penalty status.
    if (Stations.Count <= 1 && mOp.PenaltyPunchDieStatus > 0) n = -1;
    return n;
    }
    // Reassigns within the current setup. If that leaves a backgauge stroke error, gauges are
    // auto-placed.
    set { if(value != NStation) {
      AssignSetup(NSetup,value);
      if (mOp.ErrBGStroke) new BGPlacer(mTech,bRover:false).AutoPlace(mOp);
      DataToScreen(EGTag.BendOpPosition);
    } }
  }

  int[] NStations =>  Enumerable.Range(1,Stations.Count).ToArray();

  int NSetup
  {
    // This is a zero-based index into the setups list, or -1 when the op's setup is absent from
    // it.
    get => mTech.Setups.IndexOf(mOp.Setup);
    set => AssignSetup(value);
  }

  int[] NSetups =>  Enumerable.Range(1,mTech.Setups.Count).ToArray();

  double OpPosition
  {
    // Shown position is mapping X, plus the first span's Min, plus the machine's NC X centre. The
    // setter inverts this: entering 100 with span Min 10 and centre 50 stores mapping X 40.
    get => mOp.MappingPt.X + mOp.XSpans[0].Min + mOp.Owner.BMachine.NCXCenter;
    set
    {
      mOp.SetMappingX(value - mOp.XSpans[0].Min - mOp.Owner.BMachine.NCXCenter);
      mTech.CodeDirty = true;
      Redraw();
    }
  }

  double OpAngle {
    get {
      // Degrees between the first flex socket's X axis, with its origin dropped, and world X.
      var angcs = mOp.Flexes[0].Socket.WithOrg(Point3.Zero);
      return angcs.VecX.AngleTo(Vector3.XAxis).R2D();
    }
    set {
      var angcs = mOp.Flexes[0].Socket;
      // Rotates about Z by the difference between the new and current angle and keeps the origin;
      // going from 30 to 45 applies 15 degrees. Flatten and mapping are then dirtied, along with
      // the lower punch height of this op and both neighbouring stages.
      mOp.Flexes[0].Socket = (angcs.WithOrg(Point3.Zero) * Matrix3.Rotation(Vector3.ZAxis,(value-OpAngle).D2R())).WithOrg(angcs.Org);
      mOp.Dirty(EBStatus.AllLive,EBDirty.Flatten|EBDirty.Mapping);
      DirtyLowerPunchHeight(mOp);
      DirtyLowerPunchHeight(mOp.PrevStage);
      DirtyLowerPunchHeight(mOp.NextStage);
      mTech.CodeDirty = true;
      mTech.SimulateTo(EBPhase.Bend,0);
      Glob.Refresh();
    }
  }

  public double PrebendAngle
  {
    get => mOp.PrebendAngle.R2D();
    set => mOp.PrebendAngle = value.D2R();
  }

  public bool PreBending {
    // Prebending means the first flex has more than one phase.
    get => mOp.Flexes[0].PhaseCount > 1;
    set {
      if (value == PreBending) return;
      object selection;
      string savedseqstage;
      // Adding selects the first new pre-op. Removing selects the returned op and clears its
      // prebend lock.
      using(new DeferTechNotify(mTech)) {
        if (value) {
          var preops = mTech.AddPreBend(mOp);
          selection = mTech.SimOp = preops[0];
        } else {
          var preop = mTech.RemovePreBend(mOp);
          preop.IsPrebendLocked = false;
          selection = mTech.SimOp = preop;
        }
        mTech.IsSequenceLocked = true;
        mTech.Owner.DoBendTooling(EDoFlags.Tooling | EDoFlags.Sequence | EDoFlags.Setup);
      }
      if (!(savedseqstage = mTech.ManualSeqStage).IsBlank()) {
        //Required to get the re-arranged stages applied to the project in the order requested by the user
        mTech.ManualSeqStage = null;
        mTech.ManualSeqStage = savedseqstage;
      }
      BHub.Selection = selection;
    }
  }

  void ComputeSteps() {
    // Dirtying transition speeds, then reading Steps, makes the getter recompute them.
    mOp.Dirty(EBDirty.TransitionSpeeds);
    _ = mOp.Steps;
  }

  void EditACBSettings() {
    // Creates ACB settings on first use, stores them on the op, then selects them.
    BHub.Selection=mOp.ACB ?? (mOp.ACB=new ACBSettings(mOp));
  }

  void FlipOp() {
    // The previous NoGAPAdjust value is restored in finally, even if flipping throws.
    var pno = mTech.NoGAPAdjust;
    try {
      mTech.NoGAPAdjust=true;
      if(mOp.IsZBend) {
        // Asymmetric Z-bends flip the station of the first punch or die mount; symmetric ones
        // toggle the rotated flag and reposition gauges.
        if (mOp.IsAssymetric) {
          var bm = mOp.PunchMounts.Concat(mOp.DieMounts).FirstOrDefault();
          bm?.Setup.FlipZBendStation(bm);
        } else {
          mOp.IsZBendRotated = !mOp.IsZBendRotated;
          mOp.DoPositionGauges(null);
        }
      } else {
        mOp.IsFlipped = !mOp.IsFlipped;
        // If the flip causes a tooling crash, the op is reassigned to its current setup and
        // station.
        if (mOp.ErrToolingCrash) AssignSetup(NSetup,NStation);
        mOp.DoPositionGauges(null);
        if (mTech.BMachine.HasBendAids) mOp.BAPlacer.DoPlace();
        Glob.Refresh();
      }
      // The flip is locked and Steps is read so it recomputes.
      mOp.FlipLocked = true;
      _ = mOp.Steps;
    } finally {
      mTech.NoGAPAdjust=pno;
    }
  }

  bool mShowOpPosition;

  bool ShowOpPosition{set => Set(ref mShowOpPosition,value,Redraw);}

  void OnTechPropChanged(object sender,EProp prop) {
    // Only SimStage changes react. Selection follows the simulated stage unless Shift or Ctrl is
    // held, or the stage is already this op.
    const EProp MASK = EProp.SimStage;
    if (prop == MASK && mTech.SimStage != mOp && !UI.ShiftPressed && !UI.CtrlPressed) BHub.Selection = mTech.SimStage;
  }

  void ShowY0Shadow() {
    var d = new Drawing2();
    var l = new Layer2("Dot",Color32.DarkBlue,ELType.Roadway);
    foreach (var fr in mOp.XSpans) {
      var pl = new Pline(Geo.P2(fr.Min,200, fr.Min,0, fr.Max,0, fr.Max,200,fr.Min.Add(1),200));
      d.Entities.Add(new E2Pline(pl) { Layer = l });
    }
    var bounds = mOp.Y0Shadow;
    // Y0 shadow rectangles join the span outlines, and a point marks the origin; the drawing opens
    // as a new part.
    foreach (var b in bounds) d.Add(Pline.MakeRectangle(b));
    d.Entities.Add(new E2Point(Point2.Zero));
    Hub.Edit(new Part() { Dwg = d });
  }

  void ShowLocalFlat() {
    foreach(var op in mTech.Ops) {
      // Only mOp is processed, and only when it is neither skipped nor a hem.
      if (op.IsSkipped || op.IsHem || op != mOp) continue;
      var lf = op.LocalFlat;
      var dwg = new DwgBuilder();
      dwg.Add(Point2.Zero);
      for(var i=0;i<lf.Shape.Count;i++) {
        // Bit 1 of the kind picks the colour (dark red when set) and bit 0 picks the line type
        // (roadway when set). Kind 3 is therefore dark red roadway.
        var nkind = (int)lf.Kind[i];
        var color = (nkind & 2) == 0 ? Color32.Blue : Color32.DarkRed;
        var ltyp = (nkind & 1) == 0 ? ELType.Continuous : ELType.Roadway;
        dwg.Add(lf.Shape[i],color,ltyp);
      }
      var fw = op.FlatWidth;
      // Marks plus and minus half the flat width on the Y axis, then draws each unmerged span as a
      // line on the X axis.
      dwg.Add(Geo.P2(0,fw/2));
      dwg.Add(Geo.P2(0,-fw/2));
      foreach (var d in op.UnmergedXSpans) dwg.Add(Pline.MakeLine(Geo.P2(d.Min,0),Geo.P2(d.Max,0)));
      dwg.Edit();
    }
  }

  void MaskErrors(bool mask) {
    (mOp as IBSimStage).MaskErrors(mask);
    mTech.CodeDirty = true;
    Glob.Refresh();
    // Fires the modeler property on the current part editor, if one exists.
    PartEditor.Current?.PFire(EProp.Modeler);
  }

  void SkipBend() {
    // Skipping takes effect only when more than one op is unskipped; otherwise the flag is set
    // false, so at least one bend stays active.
    mOp.IsSkipped = mTech.UnskippedOps.Count > 1;
    mTech.CodeDirty = true;
    Glob.Refresh();
  }

  void UnskipBend() {
    mOp.IsSkipped = false;
    mTech.CodeDirty = true;
    Glob.Refresh();
  }

  public void UngroupBend() {
    using (new DeferTechNotify(mTech)) {
      var setup = mOp.Setup;
      // Ungrouped ops lose their Z-bend tag. When any exist, they take the original setup, tooling
      // and sequence rerun, and the first one is selected.
      var zbops = mTech.Ungroup(mOp);
      zbops.ForEach(o => o.IsZBendTagged = false);
      if (zbops.Count > 0) {
        zbops.ForEach(a => a.Setup = setup);
        mTech.Owner.DoBendTooling(EDoFlags.Sequence | EDoFlags.Tooling);
        BHub.Selection = mTech.SimOp = zbops[0];
      }
    }
  }

  ////////////////////////////////////////////////////////////////////////////////
  //                               Support Methods                              //
  ///////////////////////////////////////////////////////////////////////////////

  List<List<BendMount>> Stations => mOp.Setup.StationGroups;

  /// <summary>
  /// nSetup is a zero-based index into Setups, and the station defaults to -1.
  /// </summary>
  public void AssignSetup(int nSetup,int nStation = -1) => mOp.DoAssignSetup(mTech.Setups[nSetup],nStation);

  /// <summary>
  /// A null stage is ignored.
  /// </summary>
  internal static void DirtyLowerPunchHeight(IBSimStage stage) => stage?.IDirty(EBInput.LowerPunchHeight);

  #region ------------fields------------
  readonly BendOp mOp;
  readonly BendTech mTech;
  FlexSpine mSpine;
  #endregion
}

[DragOp(Draw = true)]
class BendOpDragger : DragOnLine
{
  /// <summary>
  /// The drag edge comes from where the click falls on the span. For a span 0..400 (mid 200,
  /// quarter 100), x below 100 drags the left edge (-1), above 300 the right (1), else the middle
  /// (0).
  /// </summary>
  public BendOpDragger(BendTech tech,Point3 pt,Action finished) : base(pt,pt.Move(100)) {
    mFinished=finished;
    mStartX=(mOp=(mTech=tech).SimOp).MappingPt.X;
    mStroke=mOp.DragStroke;
    mDragEdge=0;
    var xspan = mOp.XFullSpan.Translated(mOp.MappingPt.X);
    if (pt.X < xspan.Mid - xspan.Length / 4) mDragEdge=-1;
    if (pt.X > xspan.Mid + xspan.Length / 4) mDragEdge=1;
  }

  protected override void Action(DragOperation.EAct act) {
    //figure out the new posn based on mouse drag amount Pt.X
    //apply any snap constraints that might be relevant
    //iterate the project to update it
    var erosion = (mOp.XFullSpan.Length - mOp.Settings.BendToolShorterBy) / 2;
    var kSnap = 1.5 * FX.PickBoxF;
    // Mouse offset is clamped to the op's drag stroke range.
    var dragx = (Pt.X - Anchor.X).Clamp(mStroke.Min,mStroke.Max);
    var newx = mStartX + dragx + erosion * mDragEdge + mOp.XFullSpan.Mid;
    var snapx = double.NaN;
    if (mOp.Setup != null) {
      // Snaps to the mount end on the dragged side, or to the mount centre for a middle drag,
      // within 1.5 pick boxes. kSnap shrinks as matches are found, so the closest mount wins.
      foreach(var bm in mOp.Setup.Mounts) {
        var mount = bm.MountPt.X + mDragEdge * bm.Length / 2;
        var diff = (newx -  mount).Abs();
        if (diff < kSnap) {
          kSnap = diff;
          snapx = mount;
        }
      }
    }
    if (!snapx.IsNaN()) newx = snapx;
    // Inverts the newx formula back into a mapping X.
    mOp.SetMappingX(newx - mOp.XFullSpan.Mid - erosion * mDragEdge);
    mTech.CodeDirty=true;
    XSnap = snapx;
    // On finish, gauges are repositioned if backgauge errors exist, then the callback runs and an
    // undo mark is set.
    if(act == DragOperation.EAct.Finish) {
      if(mOp.ErrBGStroke || mOp.ErrBGMissing) mOp.DoPositionGauges(null);
      mFinished.Invoke();
      Undo.Mark(4915.XL());
    }
  }

  public override void OnDraw() {
    if (!mXSnap.IsNaN()) {
      using (new LuxNoHLR(ELayer.Selected)) {
        var x = mXSnap;
        var z = mOp.DieHeight;
        // A vertical snap line runs from 150 below to 300 above the die height.
        Lux.Draw(EDraw.Line,Geo.P3(x,0,z-150,x,0,z+300));
      }
    }
  }

  readonly int mDragEdge;
  readonly double mStartX;
  readonly DRange mStroke;
  readonly BendOp mOp;
  readonly BendTech mTech;
  readonly Action mFinished;
  double mXSnap = double.NaN;

  double XSnap {set {
    // Redraws only when AnDiff reports a difference, so a repeated snap value causes no redraw.
    if(mXSnap.AnDiff(value)) {
      mXSnap = value;
      Redraw();
    }
  } }
}

public class BendOpsGlob : Glob
{
  readonly BendOp[] mOps;
  readonly BendTech mTech;
  public BendOpsGlob(BendOp[] ops) : base(ops) { mOps=ops; mTech=ops[0].Owner; }

  public override void GetUI(List<GElement> set) {
    // The header text is built from the number of selected ops.
    Header(421.XL(mOps.Length));
    if (mTech.CanGroup(mOps)) Button(EGTag.GroupBends,() => GroupBends(false),418);
    if (mOps.Length == 2) {
      if (mOps[0].MakesZBendWith(mOps[1])) Button(EGTag.MakeZBend,() => GroupBends(true),420);
      // The Swap button is offered only when swapping the two ops in a copy of the sequence still
      // gives a valid order over the whole list.
      var ops = mTech.Ops.ToList();
      ops.Swap(ops.IndexOf(mOps[0]),ops.IndexOf(mOps[1]));
      var isvalid = ops.IsValidOrder(0,ops.Count - 1);
      if (isvalid) Button(EGTag.SwapBends,SwapBends,802);
    }
  }

  public void GroupBends(bool iZBend) {
    using (new DeferTechNotify(mTech)) {
      // The frame is reset to 0 before grouping. A Z-bend result gets its kind and tag set before
      // tooling reruns.
      mTech.Frame = new SFrame(0);
      var res = mTech.Group(mOps,iZBend);
      if(res != null) {
        if (iZBend) {
          res.Kind = EBendKind.ZBend;
          res.IsZBendTagged = true;
        }
        mTech.Owner.DoBendTooling(EDoFlags.Tooling | EDoFlags.Sequence);
        mTech.SimOp = res;
        BHub.Selection = res;
      }
    }
  }

  void SwapBends() {
    using (new DeferTechNotify(mTech)) {
      var ops = mTech.Ops.ToList();
      ops.Swap(ops.IndexOf(mOps[0]),ops.IndexOf(mOps[1]));
      mTech.SetSequence(ops);
      mTech.IsSequenceLocked = true;
      mTech.Owner.DoBendTooling(EDoFlags.Tooling | EDoFlags.Sequence);
      // After the swap, the frame moves to the stage now holding the second selected op.
      mTech.Frame=new SFrame(mTech.Stages.IndexOf(mOps[1]));
    }
  }
}

[DragOp(Draw = true)]
abstract class BMountDragOpSnap : DragInPlane
{
  /// <summary>
  /// The drag plane passes through pt and is spanned by X and Z, so mounts move in the XZ plane.
  /// </summary>
  protected BMountDragOpSnap(BendMount[] bms,Point3 pt,Action finished) : base(new PlaneDef(pt,pt + Vector3.XAxis,pt + Vector3.ZAxis)) {
    var bm = (mMounts=bms)[0];
    mSetup=bm.Setup;
    mFinished=finished;
  }

  public override void OnDraw() {
    if (!mXSnap.IsNaN()) {
      Lux.Layer = ELayer.Selected;
      var x = mXSnap;
      // The marker runs from 100 above the machine's open height down to -100, with 25-unit ticks
      // in Y at both ends. The layer is reset to 0 afterwards.
      var z = mSetup.BMachine.OpenHeight + 100;
      var zz = -100;
      Lux.Draw(EDraw.Line,Geo.P3(x,0,z,x,0,zz,x,-25,z,x,25,z,x,-25,zz,x,25,zz));
      Lux.Layer = 0;
    }
  }

  protected double XSnap {set {
    if(mXSnap.AnDiff(value)) {
      mXSnap = value;
      Redraw();
    }
  } }

  protected readonly BendMount[] mMounts;
  protected readonly BendSetup mSetup;
  protected readonly Action mFinished;
  double mXSnap = double.NaN;
}
