namespace Flux
{
	/// <summary>A regrip: the robot lays the part on the regrip station (whose jaws hold it), lets go, moves its
	/// gripper to the new hold (the other side or turned) and grips again, before the bend Op (or after it:
	/// AtPostBend). Not UsesStation (at the clamp, during the bend): the part stays in the brake while the gripper
	/// moves instead.</summary>
	public class BCRegrip : BCStage, IGripSource
	{
		/// <summary>How the part is gripped anew: at the station (laid sideways or over the station's top; after the pickup
		/// or before the deposit), at the clamp, at the brake while it bends (or standing in the die: half or full), by the
		/// jaws, or not at all (NoRegrip: the stage keeps its place but the robot holds on)</summary>
		public enum EFlavor { Station, Clamp, Brake, DuringBend = Brake, PostBend, NoRegrip, Over_top, HalfStand, FullStand, Jaws,
			GripperSideways, Over_top_Pickup, Over_top_Deposit, Sideways_Deposit, Sideways = Station }
		/// <summary>The gripper swivels 180° to win stroke: along X (left, or right: StrokeXR) or along Y; Off: no swivel</summary>
		public enum ESwivel { None, Left, Right, StrokeY, Off = None, StrokeX = Left, StrokeXR = Right }

		public BCRegrip(BCellTech cell, BendOp op, bool atPostBend = false) : base(cell)
		{
			Op = op;
			AtPostBend = atPostBend;	// (before the hold: it places the regrip among the stages)
			GripperHoldXfm = GripperHoldXfmBefore = ((IBSimStage)this).GetGripSource(EBPhase.Regrip)?.GripperHoldXfm ?? cell.DefaultHold();	// the hold the gripper has then
			GripperPlane = BCellUtil.PlaneUnder(Tech, GripperHoldXfm);
		}

		public override string NavTag => $"R{Cell.Regrips.IndexOf(this) + 1}";
		/// <summary>The bend the regrip comes before (after, when AtPostBend)</summary>
		public BendOp		Op			{ get; set; }
		/// <summary>The bend before it (its Op when at post bend or during the bend; null: right after the pickup)</summary>
		public BendOp		Op0			=> AtPostBend || DuringBend ? Op : Tech.Ops.TakeWhile(a => a != Op).LastOrDefault();
		public bool			AtPostBend	{ get; set; }
		public EFlavor		Flavor		{ get; set; } = EFlavor.Station;
		public bool			DuringBend	=> Flavor is EFlavor.Brake or EFlavor.HalfStand or EFlavor.FullStand;
		public bool			AtClamping	=> Flavor == EFlavor.Clamp;
		public bool			UsesStation	=> Flavor is EFlavor.Station or EFlavor.Over_top or EFlavor.GripperSideways or EFlavor.Over_top_Pickup
																or EFlavor.Over_top_Deposit or EFlavor.Sideways_Deposit;
		public bool			AtStation	=> UsesStation;
		public bool			PostPickup	=> Op0 == null && !AtPostBend;
		public bool			PreDeposit	=> AtPostBend && Op == Tech.Ops.LastOrDefault();
		public ESwivel		SwivelSide	{ get; set; }
		/// <summary>Grip again from the part's other face</summary>
		public bool			OtherSide	{ get; set; }
		/// <summary>The station used</summary>
		public BRegripStn	Station		{ get; set; }
		/// <summary>Where the station's jaws are set along X for this regrip (mm from the station's centre, one per jaw)</summary>
		public System.Collections.Immutable.ImmutableArray<float> RegripStnPos { get; set; } = [];
		/// <summary>1: the part lies on the station turned over (0: as held)</summary>
		public int			PartOnStnFlipped { get; set; }
		/// <summary>The turn of the part on the station about Z (radians)</summary>
		public double		PartOnStnRotate	{ get; set; }
		/// <summary>Where the part's grip centre lies from the station's centre (zero: on it)</summary>
		public Point3		PartOnStnCenter	{ get; set; }
		/// <summary>The part's face laid on the station (null: the face the gripper holds is up)</summary>
		public E3Plane		RegripStnPlane	{ get; set; }
		/// <summary>The changer's second gripper holds the part before / after the regrip</summary>
		public bool			AltGripper		{ get; set; }
		public bool			AltGripperAfter	{ get; set; }

		/// <summary>The hold before the regrip (the new one is GripperHoldXfm)</summary>
		public Matrix3		GripperHoldXfmBefore { get; set; }
		public Matrix3		GripperHoldXfm	{ get => mHold; set { mHold = value; Dirty(); foreach (var s in Cell.Arrange(Tech.Ops).OfType<BCStage>()) s.Dirty(); } }	// the later stages hold by it
		Matrix3 mHold;
		public BGripConfig	GripConfig		{ get => GripperConfig(ref mGripConfig); set => mGripConfig = value; }
		BGripConfig mGripConfig;
		public E3Plane		GripperPlane	{ get; set; }
		public Matrix3		HandleXfm		=> BCellUtil.HandleToFlat(Tech, GripperPlane, Cell.UsingJawGripper);
		public bool NormalizeGripPlane(BRobotPose pose) => BCellUtil.NormalizeGripPlane(this, Tech, Cell.UsingJawGripper);

		/// <summary>The part on the station: its grip centre over the station's jaws at RegripStnPos, turned and flipped</summary>
		public Matrix3 PartOnRegripStnXfm
		{
			get
			{
				var stn = Station ?? Cell.RegripStns.FirstOrDefault();
				var org = (stn?.Pos ?? Cell.RegripStnHome) + (PartOnStnCenter - Point3.Zero);
				var centre = GripperHoldXfmBefore.ToCS().Org;
				// the chosen face down on the station: the part is laid in that plane's frame, turned face down (none: the
				// held face up, turned over when held by the flat's bottom face, as the deposit lays it); then the grip
				// centre is brought to the station's origin
				var m = RegripStnPlane != null ? RegripStnPlane.InvXfm * Matrix3.Rotation(EAxis.X, Math.PI)
					: BCellUtil.HoldFace(GripperHoldXfmBefore) < 0 ? Matrix3.Rotation(EAxis.X, Math.PI) : Matrix3.Identity;
				m *= Matrix3.Translation(Point3.Zero - centre * m);
				m *= Matrix3.Rotation(EAxis.Z, PartOnStnRotate);
				if (PartOnStnFlipped != 0) m *= Matrix3.Rotation(EAxis.X, Math.PI);
				return m * Matrix3.Translation(org - Point3.Zero);
			}
		}
		protected override IEnumerable<EBPhase> BasePhases => Flavor == EFlavor.NoRegrip ? [EBPhase.Regrip]
			: UsesStation
			? [EBPhase.StationLeaveReady, EBPhase.Regrip, EBPhase.Opened, EBPhase.Flip, EBPhase.ClosedC, EBPhase.RgpRating]
			: [EBPhase.Regrip, EBPhase.Opened, EBPhase.ClosedC];

		/// <summary>The part as a hold finds it: on the station, else in the brake (clamped for Op, or bent by it at post
		/// bend) moved with the plane under the hold, on the die's top as the bend poses it (BendOp.HeldPose)</summary>
		Matrix3 PartXfm(Matrix3 hold)
		{
			if (UsesStation) return PartOnRegripStnXfm;
			var plane = BCellUtil.PlaneUnder(Tech, hold, Cell.UsingJawGripper);
			return Tech.Ops[0].GetPoseSheet(0)[plane].Xfm.GetInverse() * Op.GetPoseSheet(AtPostBend ? 1 : 0)[plane].XfmToMC * Matrix3.Translation(new Vector3(0, 0, Op.DieHeight));
		}

		/// <summary>(NoRegrip: the robot holds on where it is, in its one step)</summary>
		protected override BRobotPose PoseFor(EBPhase phase, BRobotPose before)
		{
			if (Flavor == EFlavor.NoRegrip) return before.Clone();
			var old = (GripperHoldXfmBefore * PartXfm(GripperHoldXfmBefore)).ToCS();
			var nw = (GripperHoldXfm * PartXfm(GripperHoldXfm)).ToCS();
			return phase switch {
				EBPhase.StationLeaveReady	=> before.WithTipCS(old.WithOrg(old.Org - old.VecZ * 300)),
				EBPhase.Regrip				=> before.WithTipCS(old),
				EBPhase.Opened				=> before.WithTipCS(old.WithOrg(old.Org - old.VecZ * 200)),
				EBPhase.Flip				=> before.WithTipCS(nw.WithOrg(nw.Org - nw.VecZ * 200)),
				EBPhase.ClosedC				=> before.WithTipCS(nw),
				_							=> before.WithTipCS(nw.WithOrg(nw.Org - nw.VecZ * 300)) };
		}

		/// <summary>The cups that hold the part after the regrip</summary>
		public IEnumerable<int> GetRegripCupsEngaged()
			=> GetRegripCupsEngaged(true);
		/// <summary>The cups on the part with the hold after the regrip (false: the hold before it)</summary>
		public IEnumerable<int> GetRegripCupsEngaged(bool after)
			=> Cell.Gripper is BCupGrip g && BCellUtil.Outline(Tech) is { } o
				? g.CupsOnPart(after ? GripperHoldXfm : GripperHoldXfmBefore, o, BCellUtil.Holes(Tech), GripConfig as BCupGripConfig) : [];

		public bool ErrGripperPart	=> (CRawState & EBCStatus.GripperPart) != 0;
		public bool ErrRobotStroke	=> (CRawState & (EBCStatus.RobotStroke | EBCStatus.RegripStroke)) != 0;

		/// <summary>Drops the poses and the station choice: both are found again</summary>
		public void Invalidate() { Station = null; Dirty(); }
		/// <summary>The same, for a change that makes the status (why) be computed again: the checks run on the new poses</summary>
		public void Invalidate(EBStatus why) => Invalidate();

		protected override EBCStatus Check()
		{
			EBCStatus s = 0;
			if (UsesStation && Cell.RegripStns.Count == 0) s |= EBCStatus.NoRegripStn;
			if (UsesStation && (Station ?? Cell.RegripStns.FirstOrDefault()) is { } stn && (!stn.Travel.Contains(PartOnStnCenter.X) || RegripStnPos.Any(a => !stn.Travel.Contains(a)))) s |= EBCStatus.RegripStroke;
			if (Cell.Gripper != null) s |= Cell.Gripper.CheckHold(this, Tech);
			return s;
		}
	}
}
