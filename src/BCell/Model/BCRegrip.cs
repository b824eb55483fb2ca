namespace Flux
{
	/// <summary>A regrip: the robot lays the part on the regrip station (whose jaws hold it), lets go, moves its
	/// gripper to the new hold (the other side or turned) and grips again, before the bend Op (or after it:
	/// AtPostBend). DuringBend: the part stays clamped in the brake while the gripper moves instead.</summary>
	public class BCRegrip : BCStage, IGripSource
	{
		public enum EFlavor { Station, Clamp, Brake, DuringBend = Brake, PostBend }
		public enum ESwivel { None, Left, Right }

		public BCRegrip(BCellTech cell, BendOp op) : base(cell)
		{
			Op = op;
			GripperHoldXfm = GripperHoldXfmBefore = cell.DefaultHold();
		}

		public override string NavTag => $"R{Cell.Regrips.IndexOf(this) + 1}";
		/// <summary>The bend the regrip comes before (after, when AtPostBend)</summary>
		public BendOp		Op			{ get; set; }
		/// <summary>The bend before it (null: right after the pickup)</summary>
		public BendOp		Op0			=> Tech.Ops.TakeWhile(a => a != Op).LastOrDefault();
		public bool			AtPostBend	{ get; set; }
		public EFlavor		Flavor		{ get; set; } = EFlavor.Station;
		public bool			DuringBend	=> Flavor == EFlavor.Brake;
		public bool			AtClamping	=> Flavor == EFlavor.Clamp;
		public bool			UsesStation	=> Flavor == EFlavor.Station;
		public bool			AtStation	=> UsesStation;
		public bool			PostPickup	=> Op0 == null && !AtPostBend;
		public bool			PreDeposit	=> AtPostBend && Op == Tech.Ops.LastOrDefault();
		public ESwivel		SwivelSide	{ get; set; }
		/// <summary>Grip again from the part's other face</summary>
		public bool			OtherSide	{ get; set; }
		/// <summary>The station used</summary>
		public BRegripStn	Station		{ get; set; }
		/// <summary>Where the part lies on the station along its jaws (mm from the station's centre)</summary>
		public double		RegripStnPos { get; set; }
		public bool			PartOnStnFlipped { get; set; }
		/// <summary>Quarter turns of the part on the station</summary>
		public int			PartOnStnRotate	{ get; set; }
		/// <summary>The part's grip centre lies on the station's centre</summary>
		public bool			PartOnStnCenter	{ get; set; } = true;
		/// <summary>The changer's second gripper holds the part before / after the regrip</summary>
		public bool			AltGripper		{ get; set; }
		public bool			AltGripperAfter	{ get; set; }

		/// <summary>The hold before the regrip (the new one is GripperHoldXfm)</summary>
		public Matrix3		GripperHoldXfmBefore { get; set; }
		public Matrix3		GripperHoldXfm	{ get; set; }
		public BGripConfig	GripConfig		{ get; set; }
		public E3Plane		GripperPlane	{ get; set; }
		public bool NormalizeGripPlane(BRobotPose pose) => BCellUtil.NormalizeGripPlane(this, Tech);

		/// <summary>The part on the station: its grip centre over the station's jaws at RegripStnPos, turned and flipped</summary>
		public Matrix3 PartOnRegripStnXfm
		{
			get
			{
				var stn = Station ?? Cell.RegripStns.FirstOrDefault();
				var org = (stn?.Pos ?? Cell.RegripStnHome) + Vector3.XAxis * RegripStnPos;
				var centre = GripperHoldXfmBefore.ToCS().Org;
				var m = Matrix3.Translation(Point3.Zero - centre) * Matrix3.Rotation(EAxis.Z, PartOnStnRotate * Math.PI / 2);
				if (PartOnStnFlipped) m *= Matrix3.Rotation(EAxis.X, Math.PI);
				return m * Matrix3.Translation(org - Point3.Zero);
			}
		}
		/// <summary>The station's jaw plane (its frame)</summary>
		public CoordSystem RegripStnPlane => new((Station ?? Cell.RegripStns.FirstOrDefault())?.Pos ?? Cell.RegripStnHome);

		protected override IEnumerable<EBPhase> BasePhases => UsesStation
			? [EBPhase.StationLeaveReady, EBPhase.Regrip, EBPhase.Opened, EBPhase.Flip, EBPhase.ClosedC, EBPhase.RgpRating]
			: [EBPhase.Regrip, EBPhase.Opened, EBPhase.ClosedC];

		protected override BRobotPose PoseFor(EBPhase phase, BRobotPose before)
		{
			var part = PartOnRegripStnXfm;
			var old = (GripperHoldXfmBefore * part).ToCS();
			var nw = (GripperHoldXfm * part).ToCS();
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
			=> Cell.Gripper is BCupGrip g && BCellUtil.Outline(Tech) is { } o ? g.CupsOnPart(GripperHoldXfm, o, BCellUtil.Holes(Tech), GripConfig as BCupGripConfig) : [];

		public bool ErrGripperPart	=> (CRawState & EBCStatus.GripperPart) != 0;
		public bool ErrRobotStroke	=> (CRawState & (EBCStatus.RobotStroke | EBCStatus.RegripStroke)) != 0;

		/// <summary>Drops the poses and the station choice: both are found again</summary>
		public void Invalidate() { Station = null; Dirty(); }

		protected override EBCStatus Check()
		{
			EBCStatus s = 0;
			if (UsesStation && Cell.RegripStns.Count == 0) s |= EBCStatus.NoRegripStn;
			if (UsesStation && (Station ?? Cell.RegripStns.FirstOrDefault()) is { } stn && !stn.Travel.Contains(RegripStnPos)) s |= EBCStatus.RegripStroke;
			if (Cell.Gripper != null) s |= Cell.Gripper.CheckHold(this, Tech);
			return s;
		}
	}
}
