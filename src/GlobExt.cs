using System.Linq;
using System.Collections.Generic;

namespace Flux
{
    /// Glob for a single transfer robot pickup
    internal class TPickupGlob : Glob
    {
        private TransferStage mStage;
        private TransferPos mPos;

        /// <summary>
        /// The base glob is built on the stage's A position, and that same position is cached in
        /// mPos for the property getters and setters.
        /// </summary>
        private TPickupGlob(TransferStage stage) : base(stage.A)
            { mPos = (mStage = stage).A; }

        /// Factory to create an instance for either a shelf or a cup(TT_Shelf only)
        public static new TPickupGlob Make(TTComponent comp)
        {
            // No pickup glob is offered while the cell is being edited.
            if (comp.Cell.Editing)
                return null;
            var tech = Part.Current?.TransferTech;
            if (tech == null)
                return null;

            // Only a shelf that some stage uses as its A shelf gets a glob. Any other component
            // returns null.
            var stage = tech.Stages.FirstOrDefault(a => a.A.Shelf == comp);
            return stage == null ? null : new TPickupGlob(stage);
        }

        /// Factory to create an instance for a pickup stage being previewed(Dock2 only)
        public static new TPickupGlob Make(TransferTech tech)
        {
            if (tech.Cell.Editing || tech.Stages.Length == 0)
                return null;
            // This assumes Frame.Stage is a valid index into Stages. An empty Stages array was
            // already rejected above.
            var stage = tech.Stages[tech.Frame.Stage];
            if (stage.Kind != TransferStage.EKind.Pickup)
                return null;
            // The pivot is the first OnDock step. If there is none, the middle step is used: with
            // 7 steps and no OnDock step, the pivot is 3.
            var sPivot = stage.Steps.IndexOf(a => a.Phase == EBPhase.OnDock);
            if (sPivot == -1)
                sPivot = stage.Steps.Length/2;
            // The glob exists only for frame steps up to and including the pivot.
            return tech.Frame.Step > sPivot ? null : new TPickupGlob(stage);
        }

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(EGTag.Pickup));
            const double dP = 2000;
            const double decimals = 10;
            GTextBox.MakePair(set, this,
             EGTag.PositionXY, "XPosition", -dP, dP, decimals, 4430, ",",
             EGTag.YPosition,  "YPosition", -dP, dP, decimals, 4430, 2, false);
            set.Add(new GTextBox(EGTag.Angle, this, "Angle", -2*System.Math.PI,
                2*System.Math.PI, 5));
            set.Add(new GHyperlink(EGTag.Camera, new BCameraProxy()){ToolTip = 5047});
            set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.EditGripper, mStage.Tech.Grippers[0]));
            // Building the UI also moves the stage to its OnDock phase.
            mStage.Goto(EBPhase.OnDock, 1);
        }

        private double Angle {
         get {
            // The angle is measured in the XY plane from the local X axis, so it lies in (-π, π].
            var a = Vector3.XAxis*Matrix3.To(mPos.Local);
            return System.Math.Atan2(a.Y, a.X);
         }
         set {
            // Only the in-plane rotation is replaced. The origin w.Org is kept as it is.
            var w = CoordSystem.World*Matrix3.To(mPos.Local);
            var newX = Vector3.XAxis.Rotate(EAxis.Z, value);
            Vector3 newZ = w.VecZ*newX;
            mPos.Local = new CoordSystem(w.Org, newX, newZ);
         }
        }

        // Get the position of the part center as measured on the shelf
        private Point3 Center {
         get {
            Bound3 loc = mPos.Shelf.TableBound;
            // Example: if this corner is (100, 50, 20) and the part origin on the shelf is (112.5,
            // 60, 20), the Center is (12.5, 10, 0).
            var a = Geo.P3(loc.XMin, loc.YMin, loc.ZMax);   // lower left rear corner of the nest
            var v = Point3.Zero*Matrix3.To(mPos.Local)*mPos.Shelf.Xfm - a;
            return ((Point3)v).Round(1);
         }
         // This moves by the distance between the new and current center, along GetPartAdjustDir.
         // Because the getter rounds, reading back may differ slightly from the value that was
         // set.
         set { mPos.Local *= Matrix3.Translation(mPos.GetPartAdjustDir(value-Center)*value.DistTo(Center)); }
        }

        /// <summary>
        /// Each setter changes one coordinate and re-reads Center for the other two.
        /// </summary>
        private double XPosition { get {return Center.X;} set {Center = Geo.P3(value, Center.Y, Center.Z);} }
        private double YPosition { get {return Center.Y;} set {Center = Geo.P3(Center.X, value, Center.Z);} }
    } // class TPickupGlob

    /// Glob for a single transfer robot gripper mechanism
    internal class TGripperGlob : Glob
    {
        private TransferTech mTech;
        private TransferStage mStage;   // null when not on Dock2
        private CoordSystem mCS0;   // tip CS of gripper

        private TGripperGlob(TransferTech tech, TransferStage stage) : base(stage)
            { mTech = tech; mStage = stage; mCS0 = CS;}

        public static new TGripperGlob Make(TTComponent comp)
        {
            // Only components whose item is a BCupGrip get a gripper glob.
            if (!(comp.Item is BCupGrip))   // all we are interested in is the gripper glob
                return null;
            var tech = Part.Current?.TransferTech;
            if (tech == null || tech.Cell.Editing)
                return null;
            TransferStage stage = null;
            // A stage is kept only when the current frame stage is a Pickup. Otherwise mStage
            // stays null and the position editors are not offered.
            if (tech.Stages.Length > 0)
            {
                stage = tech.Stages[tech.Frame.Stage];
                if (stage.Kind != TransferStage.EKind.Pickup)
                    stage = null;
            }
            return new TGripperGlob(tech, stage);
        }

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(5005));
            set.Add(new GChoices(EGTag.Name, this, nameof(Gripper), nameof(Grippers)){WideCombo = true});
            set.Add(new GCheckBox(EGTag.Filtered, this, nameof(Filtered)){ToolTip = 5039});
            // The position and angle setters write mStage.PartState, so they require a stage.
            if (mStage == null)
                return;

            const double dP = 2000;
            GTextBox.MakePair(set, this, 
             EGTag.PositionXY, "XPosition", -dP, dP, 5, 4429, ",",
             EGTag.YPosition,  "YPosition", -dP, dP, 5, 4429, 1, false);
            set.Add(new GTextBox(EGTag.Angle, this, "Angle", -2*System.Math.PI,
                2*System.Math.PI, 5){Decimals = 1});
            set.Add(new GNavigate(GNavigate.EDir.Down, EGTag.EditPickup2, mStage.A.Shelf){ToolTip = 4436});
            mStage.Goto(EBPhase.OnDock, 1);
        }

        // filter flag for gripper choices
        static bool mFiltered = true;
        /// <summary>
        /// Refresh is called so that the Grippers choices are rebuilt with the new filter.
        /// </summary>
        private bool Filtered { get {return mFiltered;} set {mFiltered = value; Refresh();} }

        // the current gripper
        private BCupGrip Gripper { get {return (BCupGrip)mTech.Grippers[0].Item;} set {mTech.SetGripper(0, value);} }

        private List<GChoiceItem> Grippers { get {
         // tooltip generator shared by all the choices
         System.Func<object, object> tt = BCupGripGlob.RenderTooltip;

         // filter and select out the cups
         var ss = mTech.GetGrippers(mFiltered).OfType<BCupGrip>();

         // an ill-formed project file may already use a gripper not in the list,
         // so: if the current gripper is filtered out, make sure it is still mentioned
         var a = ss.ToList();
         if (!a.Contains(Gripper)) a.Add(Gripper);

         // sort them first, then make the choice items
         var grippers = a.OrderBy(grp => System.Math.Max(grp.FPBound.Height, grp.FPBound.Width))
            .Select(grp => new GChoiceItem(grp.Name, grp, true, tt)).ToList();
         // The choices run from the smallest to the largest footprint side. A 50x50 cup (key 50)
         // is listed before a 40x60 cup (key 60).
         return grippers;
        }}

        // xfm of the gripper mechanism for current stage
        private CoordSystem CS {
         get {
            // With no stage, World is returned, so X, Y and Angle all read as zero.
            return mStage?.PartState.PartToTip.ToCS() ?? CoordSystem.World;
         }
         set {
            var xfm = Matrix3.To(value);
            // construct a state that maintains the same cup position on the part table
            var transPart0 = mStage.A.FinishedPart ? mTech.OnePoseSheet : mTech.ZeroPoseSheet;
            mStage.PartState = new SMPartState(mTech.Part.Model, xfm, transPart0);
         }
        }

        /// <summary>
        /// Each position setter keeps the other coordinates and all axes of CS.
        /// </summary>
        private double XPosition {get {return CS.Org.X;}  set {CS   = CS.WithOrg(Geo.P3(value, CS.Org.Y, CS.Org.Z));}}
        private double YPosition {get {return CS.Org.Y;}  set {CS   = CS.WithOrg(Geo.P3(CS.Org.X, value, CS.Org.Z));}}
        private double Angle     {get { return System.Math.Atan2(CS.VecX.Y, CS.VecX.X);}
         set {
            // The angle rotates about world Z. The origin is kept.
            var x = Vector3.XAxis.Rotate(EAxis.Z, value);
            var y = CS.VecZ*x;
            CS = new CoordSystem(CS.Org, x, y);
         }
        }
    } // class TGripperGlob
} // ns Flux
