/*
 * Builds the editing panel and viewport overlay for a robot waypoint of a transfer tech, and
 * exists only while the part editor shows the TransferTech view. The tech's frame (stage, step,
 * lie) drives it: InitStep reads it into mFrame, mStage, mStep, mPose and a working BWaypoint
 * mWay. Edits of position, pitch, roll, axes and interpolation write into mWay and call Update,
 * which stores mWay in the stage's WPDict, moves the frame to that waypoint's step and re-runs
 * InitStep. Custom waypoints use free EBPhase keys Custom to Custom20, ordered by Anchor and
 * Delta. Frame changes the glob makes itself run with mDontClose set, so the frame watcher does
 * not rebuild it mid-edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Flux
{
    [GlobAttribute(Draw = true)]
    internal class TRobotWaypointGlob : Glob
    {
        //
        // ADT
        private enum EWPMode  { GripPt, WristPt, Axes }
        private enum EInterp  { Linear, Axis }

        //
        // Fields
        private bool                mDontClose;
                   
        /// <summary>
        /// Static, so the chosen display mode carries over to later instances of this glob.
        /// </summary>
        private static int          mnMode;
        private  TransferTech       mTech;
        private  TransferStep       mStep;
        private  TransferStage      mStage;
        private  SFrame             mFrame;
        private  RobotPose          mPose;
        private  BWaypoint          mWay;

        //
        // Strings
        private string[] Modes    = 4266.XLSplit();
        /// <summary>
        /// Order must match EKinematic, since NInterp casts the chosen index to it.
        /// </summary>
        private string[] Interps  = 4277.XLSplit();
        private string[] RTolerances = 4420.XLSplit();

        //
        // Creation & Destruction
        private TRobotWaypointGlob(TransferTech tech, BRobotRailProxy proxy) : base(proxy)
        {
            mTech = tech;

            // Must run before GetUI or OnDraw, which read mStage, mStep and mPose.
            InitStep();
        }
        //..............................................................................
        //
        public static Glob Make(BRobotRailProxy proxy)
        {
            PartEditor  edit = PartEditor.Current;
            // Returns null outside the TransferTech view or while picking for a tooltip, so no
            // waypoint panel is made then.
            if  (edit != null  &&  edit.Skin == EPartView.TransferTech  &&  !Hub.PickingForTooltip)
                return  new TRobotWaypointGlob(edit.Part.TransferTech, proxy);

            return  null;
        }

        //
        // Properties
        protected override void OnAttach()
        {
            // Paired with PUnwatch in OnDetach, so a detached glob stops reacting to tech changes.
            mTech.PWatch(OnTechPropChanged);
        }
        protected override void OnDetach()
        {
            mTech.PUnwatch(OnTechPropChanged);
        }
        //..............................................................................
        //
        private void OnTechPropChanged(object sender, EProp prop)
        {
            // Rebuilds only when the frame has moved to another stage through an outside change;
            // changes made while mDontClose is set are ignored.
            if  (prop == EProp.Frame  &&  mTech.SimStage != mStage  &&  !mDontClose)
            {
                Refresh();
                InitStep();
                Redraw();
            }
        }

        //
        // Operations
        public override void OnDraw()
        {
            // Draws the start and end poses of the current step and the end pose of the next
            // frame's step, which is the same step when this is the last step of the last stage,
            // plus the tool path of both intervals.
            SFrame        last  = NextFrame(mFrame, 1.0);
            TransferStage lastS = mTech.Stages[last.Stage];

            RobotPose last1 = mStep .RobotPose(mStage.NRobot, 0.0);
            RobotPose last2 = mStep .RobotPose(mStage.NRobot, 1.0);
            RobotPose last3 = lastS.Steps[last.Step].RobotPose(lastS.NRobot, 1.0);

            List<Point3>  pts = new List<Point3>();

            // Any exception while drawing is caught and dropped, so a failing pose leaves the
            // overlay partly drawn.
            try
            {
                using  (new LuxNoHLR())
                {
                    Lux.Color = Color32.Yellow;

                    DrawPose(last1, ref pts);
                    DrawPose(last2, ref pts);
                    DrawPose(last3, ref pts);

                    // . . . . . . . . . . . . . . . . . . . . . . . . . Draw lower path interval
                    Lux.Color = last2.Kinematic == EKinematic.Joint ? Color32.White : Color32.Yellow;
                    CollectPath(last1, last2, ref pts);
                    Lux.Draw(EDraw.Line, pts);

                    // . . . . . . . . . . . . . . . . . . . . . . . . . Draw upper path interval
                    Lux.Color = last3.Kinematic == EKinematic.Joint ? Color32.White : Color32.Yellow;
                    CollectPath(last2, last3, ref pts);
                    Lux.Draw(EDraw.Line, pts);
                }
            }
            catch { }
        }
        //..............................................................................
        //
        private void SetStep(int n)
        {
            SFrame  frame  = mTech.Frame;
            // Clamped to a valid step index of the stage; lie 1.0 puts the frame at the end of
            // that step.
            n = n.Clamp(0, mStage.Steps.Length - 1);
            mTech.Frame = new SFrame(frame.Stage, n, 1.0);
            
            InitStep();

            DataToScreen(EGTag.All);
            EnableStuff();
            Redraw();
        }
        //..............................................................................
        //
        private void  EnableStuff()
        {
            // Position and axis fields are read-only when the step's phase cannot carry a
            // waypoint.
            bool  ro = !mStep.Phase.CanWaypoint();

            // Only the field group the current mode shows, Cartesian or axes, is toggled.
            EGTag[]  dis = (Mode == EWPMode.GripPt  ||  Mode == EWPMode.WristPt)  ?
                new[] { EGTag.ZandX, EGTag.YPosition, EGTag.ZPosition, EGTag.RPitchRoll, EGTag.RRoll }
              : new[] { EGTag.RobotX, EGTag.RobotA, EGTag.RobotB, EGTag.RobotC, EGTag.RobotD };

            dis.ForEach(e => Enable(e, !ro));

            TransferStep    next = mStage.GetNextStep(mStep);
            // Insert needs both this step and a next step that can carry waypoints; Remove needs a
            // custom step; Reset needs at least one waypoint in the stage.
            bool            nd   = next == null  ||  !next.Phase.CanWaypoint();
            Enable(EGTag.InsertWaypoint, !(ro | nd));
            Enable(EGTag.RemoveWaypoint, mStep.Phase.IsCustom);
            Enable(EGTag.ResetWaypoints, mStage.WPDict.Count > 0);
        }
        //
        public override void GetUI(List<GElement> set)
        {
            bool      dRo = !mStep.Phase.CanWaypoint();
            TransferStep    next = mStage.GetNextStep(mStep);
            bool            nd   = next == null  ||  !next.Phase.CanWaypoint();

            set.Add(new GHeader(4442.XL() + mStage.Name));
            // The slider runs over step indices, and its callback rounds the value before calling
            // SetStep.
            set.Add(new GSlider(null, EGTag.Phase, 0.0, mStage.Steps.Length - 1, mStage.Steps.IndexOf(mStep), (e, d) => SetStep(d.RoundN())));
            set.Add(new GLabel(EGTag.Name, this, nameof (StepName)) { Tiny = true });

            set.Add(new GChoices(EGTag.WPMode, this, nameof (NMode), nameof (Modes)) { WideCombo = true });
            // GripPt and WristPt show Cartesian fields; Axes mode shows one box per robot axis, 0
            // to 4, bounded by the robot's Limits.
            if  (Mode == EWPMode.GripPt  ||  Mode == EWPMode.WristPt)
            {
                set.Add(new GTextBox(                     EGTag.ZandX,      this, nameof (XPosition),-20000, 20000, 1) { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(",",                 EGTag.YPosition,  this, nameof (YPosition), -4000,  4000, 1) { Decimals = 1, Disabled = dRo, RightHalf = true });
                set.Add(new GTextBox(                     EGTag.ZPosition,  this, nameof (ZPosition), -1500,  1500, 1) { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(                     EGTag.RPitchRoll, this, nameof (Pitch),      -180,   180, 1) { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(",",                 EGTag.RRoll,      this, nameof (Roll),       -360,   360, 1) { Decimals = 1, Disabled = dRo, RightHalf = true });
            }
            else
            {
                ImmutableArray<DRange>  limits = ((Robot)mStage.Robot).Limits;
                set.Add(new GTextBox(EGTag.RobotX, this, nameof(RobotX), limits[0].Min, limits[0].Max, 10.0) { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(EGTag.RobotA, this, nameof(RobotA), limits[1].Min, limits[1].Max, 1.0)  { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(EGTag.RobotB, this, nameof(RobotB), limits[2].Min, limits[2].Max, 1.0)  { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(EGTag.RobotC, this, nameof(RobotC), limits[3].Min, limits[3].Max, 1.0)  { Decimals = 1, Disabled = dRo });
                set.Add(new GTextBox(EGTag.RobotD, this, nameof(RobotD), limits[4].Min, limits[4].Max, 1.0)  { Decimals = 1, Disabled = dRo });
            }

            // 0 to 1000 maps through Slide to a lie of 0 to 2 across this step and the next.
            set.Add(new GSlider(null, EGTag.Simulate, 0, 1000, Slide, (a, b) => Slide = b));

            set.Add(new GExpander(EGTag.Advanced, "RobotWaypoint"));
            {
                set.Add(new GChoices (EGTag.Interpolate, this, nameof (NInterp), nameof (Interps)));
                set.Add(new GChoices (EGTag.RSpeed,      this, nameof (RSpeed),  nameof (RSpeeds)));
                set.Add(new GChoices (EGTag.RTolerance1, this, nameof (RTolerance), nameof (RTolerances)));

                set.Add(new GButton  (EGTag.InsertWaypoint, InsertWaypoint) { Disabled = dRo | nd, ToolTip = 4389});
                set.Add(new GButton  (EGTag.RemoveWaypoint, RemoveWaypoint) { Disabled = !mStep.Phase.IsCustom, ToolTip = 4390, RightHalf = true });
                set.Add(new GButton  (EGTag.ResetWaypoints, ResetWaypoints) { Disabled = mStage.WPDict.Count == 0, ToolTip = 4391 });
            }
            set.Add(new GEndExpander(EGTag.RAdvanced));

            set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoStep(-1)));
            set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.Next, () => GotoStep(1)));
        }
        //
        // User Interface
        private string StepName
        {
            get
            {
                // Custom steps show their waypoint's DisplayPhase; other steps show the translated
                // phase.
                return  mStep.Phase.IsCustom  ?  mStage.WPDict[mStep.Phase].DisplayPhase  :  mStep.Phase.XL();
            }
        }
        //..............................................................................
        //
        private double Lie
        {
            get
            {
                // Yields 0 to 2: the frame's lie while the simulated step is this one, plus 1 once
                // it has moved on. For example, lie 0.3 in the next step reads as 1.3.
                double  lie = mTech.Frame.Lie;
                if (mTech.SimStep != mStep) ++lie;  // Distinguish first and last steps of a stage
                return  lie; 
            }
            set
            {
                // Kept just inside 0 to 2 so it never sits exactly on a step boundary. Above 1,
                // the remainder positions the frame in the next step, so 1.25 becomes lie 0.25
                // there. mDontClose blocks the watcher's rebuild during the change.
                double  lie = value.Clamp(0.0001, 1.9999);
                using (new PropMemo(this, nameof (mDontClose), true))
                   if (lie <= 1.0)
                      mTech.Frame = new SFrame(mFrame.Stage, mFrame.Step, lie);
                   else
                      mTech.Frame = NextFrame(mFrame, lie - 1.0);
            }
        }
        private double Slide
        {
            // Scales Lie by 500 to fit the 0 to 1000 Simulate slider; for example, slider 750 is
            // lie 1.5.
            get  { return  Lie * 500.0; }
            set  { Lie = value / 500.0; }
        }
        //..............................................................................
        //
        private SFrame PrevFrame(SFrame frame, double lie)
        {
            // Steps back one step, wrapping to the last step of the previous stage. At step 0 of
            // stage 0, only the lie changes.
            int  s = frame.Stage;
            int  t = frame.Step;         

            if (t > 0)
                 --t; 
            else if  (s > 0)
             { t = mTech.Stages[s = s - 1].Steps.Length - 1; }

            return  new SFrame(s, t, lie);
        }

        //..............................................................................
        //
        private SFrame NextFrame(SFrame frame, double lie)
        {
            int         s  = frame.Stage;
            int         t  = frame.Step;
            ImmutableArray<TransferStage>  qs = mTech.Stages;

            // Steps forward one step, wrapping to step 0 of the next stage. At the last step of
            // the last stage, only the lie changes.
            if (t < qs[s].Steps.Length - 1)
                 ++t; 
            else if  (s < qs.Length - 1)
             { ++s; t = 0; }

            return  new SFrame(s, t, lie);
        }
        //..............................................................................
        //
        private void GotoStep(int delta)
        {
            using (new PropMemo(this, nameof (mDontClose), true))
            {
                // A delta of 0 only refreshes at the current frame; -1 moves back and any other
                // delta moves forward one step, at lie 1.
                if (delta != 0)
                    mTech.Frame = (delta == -1)  ?  PrevFrame(mFrame,1) : NextFrame(mFrame,1);

                Refresh();
                InitStep();
                Redraw();
            }
        }
        //..............................................................................
        //
        private  void  InitStep()
        {
            mFrame = mTech.Frame;

            // Lie 0 is moved to the end of the previous step. Step 0 has no previous step in the
            // stage, so its lie is raised to 0.01 instead.
            if (mFrame.Lie.EQ(0))
            {
                if (mFrame.Step == 0)
                     mTech.Frame = mFrame = new SFrame(mFrame.Stage, mFrame.Step, .01);
                else
                     mTech.Frame = mFrame = PrevFrame(mFrame, 1);
            }

            mStage = mTech.Stages[mFrame.Stage];
            // Resets each stored waypoint's Phase from its key, so Phase and key always agree for
            // the lookups below.
            foreach (KeyValuePair<EBPhase, BWaypoint> pair in mStage.WPDict)  pair.Value.Phase = pair.Key;

            // mStep comes from SimStep; mPose is its robot pose at lie 1, the end of the step.
            mStep = mTech.SimStep;
            mPose = mStep.RobotPose(mStage.NRobot, 1);
            // mWay is a fresh working copy. On a custom step it takes Anchor and Delta from the
            // stored waypoint, so Update writes back the same ordering.
            mWay  = new BWaypoint(mStage, mStep);
            if (mStep.Phase.IsCustom)
            {
                BWaypoint w = mStage.WPDict[mStep.Phase];
                mWay.Anchor = w.Anchor;
                mWay.Delta  = w.Delta;
            }
        }
        //..............................................................................
        //
        private EWPMode   Mode  { get { return (EWPMode)mnMode; } }
        //
        private int    NMode
        {
            get { return  mnMode; }
            set
            {
                // The mode decides which fields GetUI builds, so the panel is refreshed.
                mnMode = value;
                Refresh();
            }
        }
        //
        private int      NInterp
        {
            get {  return  (int)mWay.Kinematic;  }
            set
            {
                mWay.Kinematic = (EKinematic)value;
                Update();
                Redraw();
            }
        }
        //..............................................................................
        //
        private void Update()
        {
            // Stores mWay under its phase, then moves the frame to that phase's step at lie 1 and
            // re-inits, so the glob follows the edited waypoint. Nudge and DataToScreen then bring
            // the simulation slider up to date.
            mStage.WPDict[mWay.Phase] = mWay;
            mStage.Dirty(ETDirty.WPDict);
            int  s = mTech.Stages.IndexOf(mStage);
            int  t = mStage.Steps.IndexOf(a => a.Phase == mWay.Phase);
            mTech.Frame = new SFrame(s, t, 1);
            InitStep();
            Redraw();
            mTech.Nudge();
            DataToScreen(EGTag.Simulate);
        }
        private void Dirty()
        {
            mStage.Dirty(ETDirty.WPDict);
        }
        private int      RSpeed
        {
            // The shown choice runs opposite to the stored Speed: choice 1 stores 4, and choice 5
            // stores 0.
            get {  return  5 - mWay.Speed;  }
            set
            {
                mWay.Speed = 5 - value;
            }
        }
        private string[] RSpeeds
        {
            get {  return  4419.XLSplit();  }
        }
        private int      RTolerance
        {
            get
            {
                // Maps the stored tolerance to its index in sTolerances; a value not listed shows
                // as index 2, which is 23.
                int  i = sTolerances.IndexOf(mWay.Tolerance);
                if  (i < 0)  i = 2;
                return  i;
            }
            set
            {
                mWay.Tolerance = sTolerances[value];
            }
        }
        private Point3       Position
        {
            // Even mode values (GripPt 0, Axes 2) use the tip origin; odd ones (WristPt 1) use the
            // wrist origin.
            get  {  return  ((int)Mode % 2 == 0  ?  mPose.TipCS : mPose.WristCS).Org;  }
            set
            {
                // Moves shorter than 1 are ignored. Otherwise the waypoint's WCS is shifted by the
                // offset and the axes are taken from the resulting pose.
                if  ((value - Position).Length >= 1)
                {
                    mWay.CopyAxesFrom( mPose.WithWCS( mWay.WCS + (value - Position) ) );
                    Update();
                }
            }
        }
        private double XPosition
        {
            get {  return  Position.X;  }
            // Each coordinate setter rebuilds the whole point from the other two current
            // coordinates.
            set  {  Position = Geo.P3(value, YPosition, ZPosition);  }
        }
        private double YPosition
        {
            get {  return  Position.Y;  }
            set  {  Position = Geo.P3(XPosition, value, ZPosition);  }
        }
        private double ZPosition
        {
            get {  return  Position.Z;  }
            set  {  Position = Geo.P3(XPosition, YPosition, value);  }
        }
        private double Pitch
        {
            get
            {
                Vector3  wz = mWay.WCS.VecZ;
                // Measures the WCS Z axis in the YZ plane: Z along +Z gives 0, and along +Y gives
                // 90. The result is then wrapped into about -180 to 180.
                double  ang = 90 - Math.Atan2(wz.Z, wz.Y).R2D();
                if      (ang < -180.001)  ang += 360;
                else if (ang >  180.001)  ang -= 360;
                return  ang;
            }
            set
            {
                // Values equal to the current pitch within a tolerance of 1 are ignored. Otherwise
                // the WCS is rotated about X through the tip or wrist origin by the difference.
                if  ( ! Pitch.EQ(value, 1) )
                {
                    double  delta = (Pitch - value).D2R();
                    CoordSystem  cs = (Mode == EWPMode.WristPt) ? mPose.WristCS : mPose.TipCS;
                    mWay.CopyAxesFrom( mPose.WithWCS( mWay.WCS * Matrix3.Rotation(cs.Org, Vector3.XAxis, delta) ) );
                    Update();
                }
            }
        }
        private double Roll
        {
            // Same value as RobotD: roll is axis 4.
            get  { return  RobotD;  }
            set  { RobotD = value;  }
        }
        private double    RobotX
        {
            get  {  return  GetAxis(0);  }
            set  {  SetAxis(0, value);  }
        }
        private double    RobotA
        {
            get  {  return  GetAxis(1);  }
            set  {  SetAxis(1, value);  }
        }
        private double    RobotB
        {
            get  {  return  GetAxis(2);  }
            set  {  SetAxis(2, value);  }
        }
        private double    RobotC
        {
            get  {  return  GetAxis(3);  }
            set  {  SetAxis(3, value);  }
        }
        private double    RobotD
        {
            get  {  return  GetAxis(4);  }
            set  {  SetAxis(4, value);  }
        }
        //
        private double GetAxis(int n)  {  return  mPose.Axes[n];  }
        //..............................................................................
        //
        private void SetAxis(int n, double value)
        {
            // Copies the pose axes, changes one, and rebuilds the waypoint from the new pose;
            // changes within 0.1 are ignored.
            double[]  axs = mPose.Axes.ToArray();
            if  (!axs[n].EQ(value, 0.1))
            {
                axs[n] = value;
                mWay.CopyAxesFrom( mPose.WithAxes(axs) );
                Update();
            }
        }
        //
        private void RemoveWaypoint()
        {
            Dictionary<EBPhase, BWaypoint>  map = mStage.WPDict;
            // Only a step that has an entry in WPDict can be removed.
            if  ( ! map.ContainsKey(mStep.Phase) )  return;

            EBPhase  anchor = mStep.Phase;
            // Waypoints on the same anchor after this one drop their Delta by one to close the
            // gap. For example, removing Delta 2 from 1, 2, 3 turns 3 into 2. The frame then
            // returns to the anchor step.
            if  (anchor.IsCustom)  anchor = map[anchor].Anchor;

            List<BWaypoint>  wys = map.Values.Where(a => a.Anchor == anchor).ToList();
            wys.Where(a => a.Delta > mWay.Delta).ForEach(a => --a.Delta);
            map.Remove(mStep.Phase);

            Dirty();
            mTech.Frame = new SFrame(mStage, anchor, 1);
            GotoStep(0);
        }
        private void ResetWaypoints()
        {
            // Clears every waypoint of the stage, then returns to the anchor step, which is the
            // step's own phase when it is not custom.
            EBPhase  anchor = mStep.Phase;
            if  (anchor.IsCustom)  anchor = mStage.WPDict[anchor].Anchor;

            mStage.WPDict.Clear();
            Dirty();

            mTech.Frame = new SFrame(mStage, anchor, 1);
            GotoStep(0);
        }
        private void InsertWaypoint()
        {
            EBPhase             k   = 0;

            EBPhase                anchor = mStep.Phase;
            Dictionary<EBPhase, BWaypoint>  map    = mStage.WPDict;

            if  (anchor.IsCustom)  anchor = map[anchor].Anchor;

            // Takes the first free key from Custom to Custom20; when all are taken it reports an
            // error and inserts nothing.
            for (EBPhase ky = EBPhase.Custom;  ky <= EBPhase.Custom20;  ++ky)
                if (!map.ContainsKey(ky))  { k = ky; break; }

            if (k == 0) { FX.Out(EOut.Error, 4392.XL()); return; }
            
            List<BWaypoint>  wys = map.Values.Where(a => a.Anchor == anchor).ToList();

            // The working mWay, holding the current pose, becomes the new waypoint under key k.
            // After a plain step its Delta is 1; after a custom step with d > 0 it is d+1; with d
            // < 0 it is d. Anchored waypoints at or past that Delta move up by one, so inserting
            // after 2 in 1, 2, 3 gives a new 3 and turns the old 3 into 4.
            short  d = mStep.Phase.IsCustom ? map[mStep.Phase].Delta : (short)0;

            mWay.Phase  = k;
            mWay.Anchor = anchor;
            if (d == 0)            mWay.Delta = 1;
            else if  (d > 0)       mWay.Delta = ++d;
            else if  (d < 0)       mWay.Delta = d; 
            wys.Where(a => a.Delta >= mWay.Delta).ForEach(a => ++a.Delta);

            Update();
            Refresh();
        }

        /// <summary>
        /// RTolerance stores and reads indices into this array, so its order is what the
        /// RTolerances choices select.
        /// </summary>
        private static int[]  sTolerances = new int[] { 25, 24, 23, 22, 21, 0 };
        //
        void CollectPath(RobotPose pose1, RobotPose pose2, ref List<Point3>  pts)
        {
            // Samples 21 points at fractions 0, 0.05 and so on up to 1; last carries the previous
            // sample into each Interpolate call.
            pts.Clear();

            RobotPose last = pose1.Clone();

            for (int  i = 0;  i <= 20;  ++i)
            {
                RobotPose  pose = pose1.Interpolate(pose2, i / 20.0, ref last);
                if  (Mode == EWPMode.WristPt)  pts.Add(pose.WristCS.Org);
                else                           pts.Add(pose.TipCS  .Org);
            }                
        }
        //..............................................................................
        //
        void DrawPose(RobotPose pose, ref List<Point3> pts)
        {
            List<Point3>  pts2 = new List<Point3>();
            // Marks the tip or wrist frame using its origin and the points 100 along its X axis
            // and 40 along its Y axis.
            CoordSystem   cs   = (Mode == EWPMode.WristPt)  ?  pose.WristCS : pose.TipCS;
            pts2.Add(cs.Org);
            pts2.Add(cs.Org + cs.VecX * 100);
            pts2.Add(cs.Org + cs.VecY * 40);
            Lux.Draw(EDraw.Lines, pts2);
        }
    }
}
