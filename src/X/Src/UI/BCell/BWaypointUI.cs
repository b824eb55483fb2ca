/*
 * Edits the robot waypoint of one step in a bend-cell simulation stage, driven by the tech's
 * current frame (stage, step, lie). InitStep reads that frame, canonicalizes it, and caches the
 * stage, the step, the step's end pose and a working BWaypoint. UI controls bind to the properties
 * by name; each setter changes the working waypoint, and Update writes it back into the stage's
 * waypoint table, marks stages dirty, re-points the frame at the edited step and runs InitStep
 * again. Frame changes made by the panel itself run with mDontClose raised, so OnTechPropChanged
 * and OnDetach treat them as internal rather than as leaving the editor.
 */
namespace Flux;

using static System.Math;
using static Flux.Geo;

[Glob(Draw = true)]
class BWaypointGlob : Glob
{
    //~ Fields

    string[] Modes = "UI_GripPt,UI_WristPt,UI_Axes".XLSplit();
    string[] Interps = "UI_Linear,UI_Hold,UI_Fine".XLSplit();
    /// <summary>
    /// The six entries line up by index with sTolerances below, so RTolerance can use one index for
    /// both the label and the stored value.
    /// </summary>
    string[] RTolerances = "UI_CoarsePE0,UI_FinePE1PE2,CustomTol3,CustomTol3,CustomTol3,UI_Off".XLSplit();

    bool mDontClose; //true when we're purposefully closing and relaunching
    /// <summary>
    /// Static, so the chosen display mode is kept when the panel is rebuilt as a new instance.
    /// </summary>
    static int mnMode;
    bool mResetEnabled;
    IBSimStage mStage;
    IBSimStep  mStep;
    SFrame     mFrame; //canonical frame
    BRobotPose mPose;
    BWaypoint  mWay;
    readonly BendTech  mTech;
    readonly BCellTech mCell;
    readonly double mNCXCenter;

    //~ Props

    double Lie
    {
        get
        {
            var f = mTech.Frame;
            var lie = f.Lie;
            // Adds one when the frame has moved on to the following step, so Lie runs from 0 to 2
            // across the current step and the next one.
            if (mTech.IStages[f.Stage].ISteps[f.Step] != mStep) ++lie;
            return lie;
        }
        set
        {
            // Values up to 1 stay in the cached step. Above 1 the frame moves to the next step
            // with lie v - 1; for example, 1.5 becomes lie 0.5 of the next step.
            var v = value.Clamp(0.0001, 1.9999); //avoid the potential for 2.0f
            using var _ = new PropMemo(this, nameof(mDontClose), true);
            if (v <= 1) mTech.Frame = new(mFrame.Stage, mFrame.Step, v);
            else        mTech.Frame = NextFrame(mFrame, v - 1); //do not set F4 to 1.0f
        }
    }
    static EWPMode Mode => (EWPMode)mnMode;
    int NMode { get => mnMode; set { mnMode = value; Refresh2(); } }
    int NInterp { get => (int)mWay.Kinematic; set { mWay.Kinematic = (EKinematic)value; Update(false); Redraw(); } }
    double NStep
    {
        // The index is found by matching phase rather than by object, because the step objects are
        // recreated by InitStep.
        get => mStage.Steps.IndexOf(a => a.Phase == mStep.Phase);
        set
        {
            var f = mTech.Frame; 
            // The value is rounded and clamped to a valid step, and the lie is set to 1 so the
            // frame shows the end of that step. The stage does not change, so OnTechPropChanged
            // takes no action and the refresh is done here.
            var step = IntExtensions.Clamp(value.RoundN(), 0, mStage.ISteps.Length - 1);
            mTech.Frame = new(f.Stage, step, 1);
            InitStep();
            Glob.DataToScreen(EGTag.All);
            EnableStuff();
            CheckTracking();
            Redraw();
        }
    }
    Point3 Position
    {
        get
        {
            // The displayed point is shifted by NCXCenter in X; RegripL, RegripR and the X axis
            // limits use the same offset.
            var pos = Mode is EWPMode.WristPt ? mPose.WristCS.Org : mPose.TipCS.Org;
            return pos + V3(mNCXCenter, 0, 0);
        }
        set
        {
            // Moves shorter than 1 unit are ignored.
            if ((value - Position).Length < 1)
                return;
            // The wrist coordinate system is always translated by the offset, in either point
            // mode; a pure translation moves the tip by the same amount.
            var pose = PoseWithCS(mPose, mWay.WCS + (value - Position), true);
            var ok = !pose.AnyOvertravel || mPose.AnyOvertravel; //allow exit once we are overtravelled
            if (pose.IsIKBroken())
                ok = false;
            // The move is rejected when the sign of axis 2 would change, for example from 5 to -3,
            // unless the current pose is already IK-broken.
            if (!mPose.IsIKBroken() && mPose.Axes[2] < 0 != pose.Axes[2] < 0)
                ok = false; //don't allow IK flipping
            if (ok) { mWay.CopyAxesFrom(pose); Update(true); }
            else CheckTracking(); //reset the fields that just turned red
        }
    }
    //In terms of the WCS Y and Z axes.
    double Pitch 
    { 
        get 
        {
            var a = mWay.WCS.VecZ;
            // Gives the angle of the WCS Z vector in the Y-Z plane. Z = (0,0,1) gives 0, and
            // (0,1,0) gives 90. (0,-0.7,-0.7) gives 90 + 135 = 225, which the wrap turns into
            // -135.
            var p = 90 - Atan2(a.Z, a.Y).R2D();
            if (p < -180.001) p += 360;
            else if (p > 180.001) p -= 360;
            return p;
        }
        set
        {
            // Changes within the tolerance passed to EQ are ignored, so a value echoed back by the
            // UI does not move the robot.
            if (Pitch.EQ(value, 1)) return;
            var apt = Mode is EWPMode.WristPt;
            var radians = (Pitch - value).D2R(); 
            var cs1 = apt ? mPose.WristCS : mPose.TipCS;
            // The chosen wrist or tip frame is rotated about the world X axis through its own
            // origin by the difference between the old and new pitch. Only overtravel is checked
            // here, not IK breakage or flipping.
            var cs2 = cs1 * Matrix3.Rotation(cs1.Org, Vector3.XAxis, radians);
            var pose = PoseWithCS(mPose, cs2, apt);
            if (!pose.AnyOvertravel)
            {
                mWay.CopyAxesFrom(pose);
                Update(true);
            }
            else CheckTracking(); //reset the fields that just turned red
        } 
    }
    double RegripL
    {
        get => mWay.RegripL + mNCXCenter;
        // Stored as float, relative to NCXCenter, and shown as an absolute value.
        set { mWay.RegripL = (float)(value - mNCXCenter); Update(false); }
    }
    double RegripR
    {
        get => mWay.RegripR + mNCXCenter;
        set { mWay.RegripR = (float)(value - mNCXCenter); Update(false); }
    }
    double RobotX { get => GetAxis(0); set => SetAxis(0, value); }
    double RobotA { get => GetAxis(1); set => SetAxis(1, value); }
    double RobotB { get => GetAxis(2); set => SetAxis(2, value); }
    double RobotC { get => GetAxis(3); set => SetAxis(3, value); }
    double RobotD { get => GetAxis(4); set => SetAxis(4, value); }
    double Roll 
    {
        // Roll is axis 4. Changing it moves the displayed point, so the X/Y controls are refreshed
        // afterwards.
        get => RobotD;
        set 
        { 
            RobotD = value; 
            Glob.DataToScreen(new[]{ EGTag.ZandX, EGTag.YPosition });
            CheckTracking();
        }
    }
    /// <summary>
    /// The choice index is the reverse of the stored speed: index 0 stores Speed 5, and index 5
    /// stores Speed 0.
    /// </summary>
    int RSpeed { get => 5 - mWay.Speed; set { mWay.Speed = 5 - value; Update(false); } }
    string[] RSpeeds => "UI_FastPE0PE1,UI_InspectKI1,,UI_ReducedTKI2,UI_Automatic2,UI_Automatic_1".XLSplit();
    int RTolerance 
    { 
        // A tolerance that is not in the table shows as index 2. For example, 23 maps to index 2,
        // and 0 maps to index 5.
        get { var n = sTolerances.IndexOf(mWay.Tolerance); return n < 0 ? 2 : n; }
        set { mWay.Tolerance = sTolerances[value]; Update(false); } 
    }
    /// <summary>
    /// The slider range 0–1000 covers Lie 0–2: 0–500 is the current step and 500–1000 is the next
    /// step.
    /// </summary>
    double Slide { get => Lie * 500; set => Lie = value/500; }
    string StepName
    {
        get 
        {
            var phase = mStep.Phase;
            // Custom (inserted) phases show their stored display name; built-in phases use the
            // localized phase.
            return phase.IsCustom() ? mStage.Waypoints[phase].DisplayPhase : phase.XL(); 
        }
    }
    double XPosition { get => Position.X; set => Position = P3(value, YPosition, ZPosition); }
    double YPosition { get => Position.Y; set => Position = P3(XPosition, value, ZPosition); }
    double ZPosition { get => Position.Z; set => Position = P3(XPosition, YPosition, value); }
    static readonly int[] sTolerances = new[]{25, 24, 23, 22, 21, 0};
 
    //~
   
    BWaypointGlob(BendTech tech, BRobotRailProxy proxy) : base(proxy)
    { 
        mTech = tech;
        mCell = mTech.Cell;
        mNCXCenter = mTech.BMachine.NCXCenter;
        mStep = null;
        mPose  = null;
        mStage = null; //force index reset
        mWay   = null;
        // Setup is skipped while a tooltip pick is in progress.
        if (!Hub.PickingForTooltip) InitStep();
    }

    /// <summary>
    /// Returns a panel only when a part is open in the waypoint view and its cell is a BM5000Tech;
    /// otherwise it returns null.
    /// </summary>
    public static new Glob Make(BRobotRailProxy proxy) 
        => PartEditor.Current is {} ed && PartEditor.Current?.Part is {} part 
        && ed.Skin is EPartView.Waypoint && part.BendTech.Cell is BM5000Tech
         ? new BWaypointGlob(part.BendTech, proxy)
         : null;

    //~ Tooltips

    public override void GetTips(List<GElement> set)
    {
        // Developer-only readout of the pose at the exact current frame, which may lie partway
        // through a step.
        if (BA.DeveloperMC)
        {
            set.Add(new GHeader("Developer pose info"));
            var frame = mTech.Frame; 
            var step = mTech.SimStep;
            var pose = step.RobotPose(frame.Lie);
            GInfo.Multiple(set, 
                "WristPos", pose.WristPt.Round(1), "TipPos", pose.TipPt.Round(1), 
                "WristMinY", ((BM5000Tech)mTech.Cell).WristMaxY.ToS(1),
                "X,A,B,C,D", pose.Axes.Select(a => a.Round(1)).ToCSV(", ", "'"));
        }
    }

    //~ Overrides

    public override void GetUI(List<GElement> set)
    {
        Header("Waypoint • " + mStage.NavTag);
        Slider(EGTag.NStep, nameof(NStep), 0, mStage.ISteps.Length - 1, null);
        Label(EGTag.Name, nameof(StepName), reborder: true);
        Choices(EGTag.WPMode, nameof(NMode), nameof(Modes), reborder: true);

        // ro is true when the current step cannot hold a waypoint; the position or axis fields
        // then become read-only.
        bool ro = !mStep.CanWaypoint();
        bool nextCannot = !GetNextStep().CanWaypoint();
        var lims = GetAxisLimits();
        switch (Mode) 
        {
            // GripPt and WristPt build the same controls. The difference comes from Mode being
            // read inside Position and Pitch.
            case EWPMode.GripPt:
                NumberPair(EGTag.ZandX, nameof(XPosition), lims[0].Min, lims[0].Max, 10, ",",
                           EGTag.YPosition, nameof(YPosition), -6000, 2500, 10, readOnly: ro);
                Number(EGTag.ZPosition, nameof(ZPosition), -3300, 2800, 10, readOnly: ro);
                NumberPair(EGTag.RPitchRoll, nameof(Pitch), -360, 360, 1.0, ",",
                           EGTag.RRoll, nameof(Roll), -360, 360, 1.0, readOnly: ro);
                break;
            case EWPMode.WristPt:
                NumberPair(EGTag.ZandX, nameof(XPosition), lims[0].Min, lims[0].Max, 10, ",",
                           EGTag.YPosition, nameof(YPosition), -6000, 2500, 10, readOnly: ro);
                Number(EGTag.ZPosition, nameof(ZPosition), -3300, 2800, 10, readOnly: ro);
                NumberPair(EGTag.RPitchRoll, nameof(Pitch), -360, 360, 1.0, ",",
                           EGTag.RRoll, nameof(Roll), -360, 360, 1.0, readOnly: ro);
                break;
            case EWPMode.Axes:
                Number(EGTag.RobotX, nameof(RobotX), lims[0].Min, lims[0].Max, 10, readOnly: ro);
                Number(EGTag.RobotA, nameof(RobotA), lims[1].Min, lims[1].Max, 1, readOnly: ro);
                Number(EGTag.RobotB, nameof(RobotB), lims[2].Min, lims[2].Max, 1, readOnly: ro);
                Number(EGTag.RobotC, nameof(RobotC), lims[3].Min, lims[3].Max, 1, readOnly: ro);
                Number(EGTag.RobotD, nameof(RobotD), lims[4].Min, lims[4].Max, 1, readOnly: ro);
                break;
        }

        Slider(EGTag.Simulate, nameof(Slide), 0, 1000);
        if (mStage is BendOp)
            set.Add(BCellGlob.MakeHyperlink(mCell, EGTag.RobotBend));

        using (new Expander(this, EGTag.Advanced, startClosed: false, tag: "RobotWaypoint"))
        {
            Choices(EGTag.Interpolate, nameof(NInterp), nameof(Interps));
            Choices(EGTag.RSpeed, nameof(RSpeed), nameof(RSpeeds));
            Choices(EGTag.RTolerance1, nameof(RTolerance), nameof(RTolerances));
            var hasRegripL = mWay.Phase.HoldingRegripPart(mStage);
            var regripLim = mCell.RegripLimits;
            NumberPair(EGTag.RegripL, nameof(RegripL), regripLim[0].Min, regripLim[0].Max, 10, ",",
                       EGTag.RegripR, nameof(RegripR), regripLim[1].Min, regripLim[1].Max, 10, 
                0, 0, hasRegripL);
            // Disables the element added last, which is the regrip pair.
            if (mCell.Tech.BMachine.IsRegripRLocked)
                set[^1].Disable(8002);
            //waypoint stuff
            Button(EGTag.InsertWaypoint, InsertWaypoint, "UI_InsertWaypoint", ro | nextCannot);
            Button(EGTag.RemoveWaypoint, RemoveWaypoint, "UI_RemoveWaypoint", !mStep.Phase.IsCustom(), true);
            Button(EGTag.ResetWaypoints, ResetWaypoints, "UI_ResetWaypoints", mStage.Waypoints.Count == 0);
            // Recorded so that Update knows whether it has to rebuild the panel to enable the
            // reset button.
            mResetEnabled = mStage.Waypoints.Count > 0;
        }
        Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoStep(-1));
        Navigate(GNavigate.EDir.Next, EGTag.Next, () => GotoStep(1));
        BCellGlob.AddNavCurrentStage(mStage, set, GNavigate.EDir.Down);
    }
 
    //~ Events

    protected override void OnAttach()
    {
        mTech.PWatch(OnTechPropChanged); //watch via interface
        mCell.EditingWaypoint = true;
    }

    protected override void OnDetach()
    {
        // A deliberate close-and-relaunch keeps the deposit simulation state and the editing flag.
        // A real close restores them.
        if (!mDontClose)
        {
            mCell.Deposits.ForEach(a => a.SimIndex = int.MaxValue);
            mCell.DepositSimIndex = -1;
            mCell.EditingWaypoint = false;
        }
        mTech.PUnwatch(OnTechPropChanged);
  }

    void OnTechPropChanged(object sender, EProp prop)
    { 
        if (prop is EProp.Frame)
        {
            var stage = mTech.IStages[mTech.Frame.Stage]; //The same stage might be at a different index
            // Only a frame change into a different stage rebuilds the panel, and only when it was
            // not started by this panel.
            if (stage != mStage && !mDontClose)
            {
                Glob.Refresh();
                InitStep();
                Redraw();
            }
        }
    }

    public override void OnDraw()
    {
        // Draws a frame marker as two segments from the origin: X at length 100 and Y at length
        // 40.
        void DrawCS(BRobotPose pose)
        {
            List<Point3> pts = new();
            var cs = Mode is EWPMode.WristPt ? pose.WristCS : pose.TipCS;
            pts.Add(cs.Org);
            pts.Add(cs.Org + cs.VecX * 100);
            pts.Add(cs.Org + cs.VecY * 40);
            Lux.Draw(EDraw.Line, pts);
        }
        var next = GetNextStep();
        // The path runs from the start of this step to its end, and then on to the end of the next
        // step.
        var p0 = mStep.RobotPose(0);
        var p1 = mStep.RobotPose(1);
        var p2 = next.RobotPose(1);
        var pts = new List<Point3>();
        void AddPts(BRobotPose p0, BRobotPose p1) //interpolate
        {
            pts.Clear();
            // Samples 21 points, at k/20 for k = 0..20.
            for (int k = 0; k <= 20; ++k)
            {
                var pose = Interpolate(p0, p1, k/20.0);
                pts.Add(Mode is EWPMode.WristPt ? pose.WristCS.Org : pose.TipCS.Org);
            }
        }
        try
        {
            using var _ = new LuxNoHLR();

            Lux.Color = Color32.Yellow; 
            DrawCS(p0);
            DrawCS(p1);
            DrawCS(p2);

            // Each segment is drawn white when the pose at its end uses mirror kinematics.
            Lux.Color = p1.Kinematic is EKinematic.Mirror ? Color32.White : Color32.Yellow; 
            AddPts(p0, p1);
            Lux.Draw(EDraw.LineStrip, pts);

            Lux.Color = p2.Kinematic is EKinematic.Mirror ? Color32.White : Color32.Yellow; 
            AddPts(p1, p2);
            Lux.Draw(EDraw.LineStrip, pts);
        }
        catch
        {
            //we're somehow drawing waypoints while not in edit mode -> the robot pose is in an invalid state
        }
    }

    //~ Update

    void CheckTracking()
    {
        // Tracking is re-checked only for the five point-mode fields; axis mode has none to check.
        if (Mode is EWPMode.GripPt or EWPMode.WristPt)
        {
            Glob.CheckTracking(EGTag.ZandX);
            Glob.CheckTracking(EGTag.YPosition);
            Glob.CheckTracking(EGTag.ZPosition);
            Glob.CheckTracking(EGTag.RPitchRoll);
            Glob.CheckTracking(EGTag.RRoll);
        }
    }
    void Dirty() => mStage.IDirty(EBInput.Waypoint);
    /// <summary>
    /// The last stage has no following stage to mark.
    /// </summary>
    void DirtyNext() { int n = mFrame.Stage; if (n < mTech.Stages.Length - 1) mTech.Stages[n + 1].IDirty(EBInput.Waypoint); }
    /// <summary>
    /// Applies the same enable rules as GetUI, but without rebuilding the controls.
    /// </summary>
    void EnableStuff()
    {
        //main controls
        bool ro = !mStep.CanWaypoint();
        var all = Mode switch
        { 
            EWPMode.Axes => new[]{EGTag.RobotX, EGTag.RobotA, EGTag.RobotB, EGTag.RobotC, EGTag.RobotD}, 
            _ => new[]{EGTag.ZandX, EGTag.YPosition, EGTag.ZPosition, EGTag.RPitchRoll, EGTag.RRoll} 
        };
        all.ForEach(a => Glob.Enable(a, !ro));
        //extra controls
        var next = GetNextStep();
        bool nextCannot = next == null || !next.CanWaypoint();
        Glob.Enable(EGTag.InsertWaypoint, !(ro | nextCannot));
        Glob.Enable(EGTag.RemoveWaypoint, mStep.Phase.IsCustom());
        Glob.Enable(EGTag.ResetWaypoints, mResetEnabled = mStage.Waypoints.Count > 0);
    }
    double GetAxis(int n) => mPose.Axes[n];
    void GotoStep(int delta)
    {
        using var _ = new PropMemo(this, nameof(mDontClose), true);
        // -1 goes back one step; any other nonzero delta goes forward. 0 only re-initializes at
        // the current frame, which RemoveWaypoint and ResetWaypoints rely on after SetFrame.
        if (delta != 0) mTech.Frame = delta is -1 ? PrevFrame(mFrame, 1) : NextFrame(mFrame, 1);
        Glob.Refresh();
        InitStep();
        Redraw();
    }
    void InitStep(bool recursing = false)
    {
        //init canonical data
        mFrame = mTech.Frame;
        // Lie 0 of a step is moved to the end (lie 1) of the previous step. For step 0, which has
        // no previous step, it becomes lie 0.01 instead.
        if (mFrame.Lie.EQ(0)) //canonicalize frame
        {
            if (mFrame.Step == 0) mTech.Frame = mFrame = new(mFrame.Stage, mFrame.Step, 0.01);
            else mTech.Frame = mFrame = PrevFrame(mFrame, 1);
        }
        //init other stuff
        mStage = (IBSimStage)mTech.IStages[mFrame.Stage];
        if (mStage is BCDeposit dep) 
        {
            mCell.EditingWaypoint = true; //so the wait times are correctly calculated
            mCell.Deposits.ForEach(a => a.SimIndex = 0);
            mCell.DepositSimIndex = dep.NDeposit;
        }
        // Each stored waypoint's Phase is set from its dictionary key.
        foreach ((var k, var v) in mStage.Waypoints) //mangle the phases so everything works (else they're zero)
            (v.Phase = k).Ignore();
        // A step index past the end of the step list runs the setup once more, with recursing set
        // so it cannot go deeper.
        if (mFrame.Step >= mStage.ISteps.Length && !recursing) InitStep(true);
        else
        {
            mStep = (IBSimStep)mStage.ISteps[mFrame.Step];
            // The step's end pose (lie 1) is the pose being edited.
            mPose = mStep.RobotPose(1);
            mWay  = new(mStage, mStep);
            if (mStep.Phase.IsCustom())
            {
                var all = mStage.Waypoints; //the one we will change
                var old = all[mStep.Phase]; //the old one
                // Editing an existing custom waypoint keeps its place in the anchor's sequence.
                mWay.Anchor = old.Anchor;
                mWay.Delta  = old.Delta;
            }
        }
    }
    void InsertWaypoint()
    {
        //find new phase
        var phase = (EBPhase)0;
        var anchor = mStep.Phase; //even if we're examining a waypoint, use the anchor to insert a new one
        var all = mStage.Waypoints;
        // A new waypoint is always anchored to a built-in phase, never to another custom waypoint.
        if (anchor.IsCustom()) anchor = all[anchor].Anchor;
        List<BWaypoint> conflicts;
        // Takes the first free custom phase. When every slot from Custom1 to CustomN is used, the
        // user is told and nothing changes.
        for (var p = EBPhase.Custom1; p <= EBPhase.CustomN; ++p) 
            if (!all.ContainsKey(p)) { phase = p; break; }
        if (phase == 0)
        {
            FX.Out(EOut.Temp, "UI_TooManyWaypoints");
            return;
        }
        conflicts = all.Values.Where(a => a.Anchor == anchor).ToList(); //fix the deltas by incrementing those of anything with a bigger delta

        mWay.Phase = phase;
        mWay.Anchor = anchor;
        // The copy goes right after the current waypoint, and later waypoints on the same anchor
        // shift up. For example, with deltas 1 and 2 and the one with delta 1 being edited, the
        // new one gets 2 and the old 2 becomes 3.
        mWay.Delta += 1;
        conflicts.Where(a => a.Delta >= mWay.Delta).ForEach(a => ++a.Delta);
        // Update stores the copy under its new phase and moves the frame to the step created for
        // it.
        Update(true);
        Refresh2();
    }
    SFrame NextFrame(SFrame frame, double lie)
    {
        int s = frame.Stage, n = frame.Step;
        var stages = mTech.IStages;
        // Advances within the stage, or to step 0 of the next stage. At the last step of the last
        // stage the position stays the same and only the lie is replaced.
        if ( n < stages[s].ISteps.Length - 1) ++n;
        else if (s < stages.Length - 1)  { ++s; n = 0;} 
        return new SFrame(s, n, lie);
    }
    SFrame PrevFrame(SFrame frame, double lie)
    {
        int s = frame.Stage, n = frame.Step;
        // Mirrors NextFrame: goes back one step, or to the last step of the previous stage. At the
        // very first step the position stays the same.
        if (n > 0) --n;
        else if (s > 0){ s--; n = mTech.IStages[s].ISteps.Length - 1; }
        return new SFrame(s, n, lie);
    }
    void Refresh2()
    {
        using var _ = new PropMemo(this, nameof(mDontClose), true);
        Glob.Refresh();
    }
    void RemoveWaypoint()
    {
        //This is a little risky because we are disposing the current step object, so we have to recreate one from a saved index
        var phase = mStep.Phase;
        var all = mStage.Waypoints;
        // Only phases that actually have a stored entry can be removed.
        if (!all.ContainsKey(phase)) { return; }
        //Fix deltas
        var anchor = phase; //'all' contains anchors and their anchorees
        if (anchor.IsCustom()) anchor = all[anchor].Anchor;
        var conflicts = all.Values.Where(a => a.Anchor == anchor).ToList();
        //actually remove and fixup frame
        conflicts.Where(a => a.Delta > mWay.Delta).ForEach(a => --a.Delta);
        all.Remove(phase);
        Dirty(); DirtyNext();
        // The frame is moved to the anchor step before GotoStep(0) re-initializes, because the
        // current step no longer exists.
        SetFrame(mStage, anchor);
        GotoStep(0);
    }
    void ResetWaypoints()
    {
        var phase = mStep.Phase; //this is a little risky as well
        var all = mStage.Waypoints;
        // The frame goes back to the built-in anchor phase, since the custom phases vanish when
        // the table is cleared.
        if (phase.IsCustom()) phase = all[phase].Anchor;
        all.Clear();
        Dirty(); DirtyNext();
        SetFrame(mStage, phase);
        GotoStep(0);
    }
    void SetAxis(int n, double value)
    {
        var axes = mPose.Axes.ToArray();
        // Changes within 0.1 of the current axis value are ignored.
        if (!axes[n].EQ(value, 0.1))
        {
            axes[n] = value;
            mWay.CopyAxesFrom(mPose.WithAxes(axes));
            Update(true);
        }
    }
    void SetFrame(IBSimStage stage, EBPhase phase) => mTech.Frame = new(stage, phase, 1);
    void Update(bool position)
    {
        if (position) 
        {
            // Position changes show the warning only once per cell. They also lock the open stroke
            // when the stage is a bend.
            if (mCell is { WaypointWarned: false }) 
            {
                mCell.WaypointWarned = true;
                MsgBox.Display(MsgBox.EStyle.OK | MsgBox.EStyle.Exclaim, "UI_WaypointChangeTitle", "UI_WaypointChangeMsg");
            }
            if (mStage is BendOp bo)
                bo.IsOpenStrokeLocked = true;
        }
        mStage.Waypoints[mWay.Phase] = mWay;
        Dirty();
        // When the edited step is the stage's last step, the following stage is also marked dirty.
        if (mStage.Steps[^1].Phase == mStep.Phase) DirtyNext();
        var a = mTech.IStages.IndexOf(mStage);
        var b = mStage.Steps.IndexOf(a => a.Phase == mWay.Phase);
        // Recomputes the stage and step indices from the waypoint's phase, because an insertion
        // changes the step list. The stage stays the same, so OnTechPropChanged does not rebuild;
        // InitStep is called directly instead.
        mTech.Frame = new(a, b, 1);
        InitStep();
        Redraw();
        mCell?.Redraw();
        Glob.DataToScreen(EGTag.Simulate);
        if (!mResetEnabled) Refresh2(); //enable the reset button if it's not already 
        CheckTracking();
    }

    static BRobotPose Interpolate(BRobotPose a, BRobotPose b, double lie)
    {
        var clone = a.Clone();
        // A clone of the first pose serves as the output buffer for the interpolation.
        return a.Interpolate(b, lie, ref clone);
    }

    //Axis limits table
    DRange[] GetAxisLimits() 
    {
        // The X limit is copied and then translated into the NCXCenter-shifted frame used by the
        // displayed coordinates.
        var arr = mTech.Cell.AxisLimits.ToArray();
        arr[0] = arr[0].Translated(mNCXCenter);
        return arr;
    }
    IBSimStep GetNextStep() 
    { 
        // At the last step of the last stage this returns the current step itself.
        var frame = NextFrame(mFrame, 1); //this will handle the edge cases
        var stage = mTech.IStages[frame.Stage];
        return (IBSimStep)stage.ISteps[frame.Step];
    }

    static BRobotPose PoseWithCS(BRobotPose pose, CoordSystem cs, bool wrist) => wrist ? pose.WithWCS(cs) : pose.WithTipCS(cs);

    /// <summary>
    /// The values match the order of the Modes labels, because NMode is used directly as the choice
    /// index.
    /// </summary>
    enum EWPMode
    {
        GripPt = 0,
        WristPt = 1,
        Axes = 2,
    }
}
