namespace Flux
{
	/// <summary>The robot picks the blank: from above the blank on its shelf (a pallet, a dispenser, or the light box
	/// when the camera must find it) down onto it, the gripper closes, it lifts and carries it to the brake.</summary>
	public partial class BCPickup : BCStage, IGripSource
	{
		public BCPickup(BCellTech cell, BCComponent shelf) : base(cell)
		{
			Shelf = shelf;
			GripperHoldXfm = cell.DefaultHold();
			GripperPlane = BCellUtil.PlaneUnder(Tech, GripperHoldXfm);
		}

		public override string NavTag => "P";
		/// <summary>Where the blank lies</summary>
		public BCComponent	Shelf		{ get; set; }
		/// <summary>The blank on the shelf: from the flat part's frame to the shelf's floor corner</summary>
		public Matrix3		PartRestXfm	{ get; set; } = Matrix3.Identity;
		/// <summary>The light box the blank is laid on to be seen by the camera (null: none)</summary>
		public BCComponent	BackLight	{ get; set; }
		/// <summary>The blank on the light box (from the flat part's frame to the box's glass)</summary>
		public Matrix3		PartLightXfm { get; set; } = Matrix3.Identity;
		/// <summary>The blank lies upside down (its bent side down): turned over in its flat box (PartXfm) and gripped
		/// from its other face (setting it takes the hold to that face)</summary>
		public bool			PartFlipped	{ get => mFlipped; set { if (value != mFlipped) { mFlipped = value; GripOtherSide(); } } }
		bool mFlipped;
		/// <summary>The dispenser turns the blank over before presenting it (null: not chosen yet); the blank's shift on
		/// the shelf from where it was laid (mm, X and Y of the shelf)</summary>
		public bool?		DispenseFlip { get; set; }
		public Vector2		DispenserShift { get => mShift; set { mShift = value; Dirty(); } }
		Vector2 mShift;
		/// <summary>Grips the blank from its other face</summary>
		public void			GripOtherSide() { GripperHoldXfm = BCellUtil.FaceHold(GripperHoldXfm, -BCellUtil.HoldFace(GripperHoldXfm), Tech.Thickness); Dirty(); }
		/// <summary>The part is picked with the changer's second gripper</summary>
		public bool			AltGripper	{ get; set; }

		public Matrix3		GripperHoldXfm	{ get => mHold; set { mHold = value; Dirty(); foreach (var s in Cell.Arrange(Tech.Ops).OfType<BCStage>()) s.Dirty(); } }	// the later stages hold by it
		Matrix3 mHold;
		public BGripConfig	GripConfig		{ get => GripperConfig(ref mGripConfig); set => mGripConfig = value; }
		BGripConfig mGripConfig;
		public E3Plane		GripperPlane	{ get; set; }
		public Matrix3		HandleXfm		=> BCellUtil.HandleToFlat(Tech, GripperPlane, Cell.UsingJawGripper);
		public bool NormalizeGripPlane(BRobotPose pose) => BCellUtil.NormalizeGripPlane(this, Tech, Cell.UsingJawGripper);

		protected override IEnumerable<EBPhase> BasePhases => [EBPhase.Pick, EBPhase.Pickup, EBPhase.PkpClosing, EBPhase.PkpFinish, EBPhase.Release, EBPhase.PickupLeaveReady];

		/// <summary>The blank's frame in the cell (turned over when it lies flipped)</summary>
		public Matrix3 PartXfm => (PartFlipped ? BCellUtil.TurnOver(Cell.FlatBox) : Matrix3.Identity)
			* (Shelf == null ? PartRestXfm : PartRestXfm * Matrix3.Translation(new Vector3(DispenserShift.X, DispenserShift.Y, Shelf.FloorHeight)) * Shelf.Xfm);

		protected override BRobotPose PoseFor(EBPhase phase, BRobotPose before)
		{
			var grip = (GripperHoldXfm * PartXfm).ToCS();
			return phase switch {
				EBPhase.Pick or EBPhase.PkpFinish or EBPhase.Release => before.WithTipCS(grip.WithOrg(grip.Org - grip.VecZ * 300)),
				EBPhase.PickupLeaveReady			=> before.WithTipCS(Cell.LoadCS),
				_									=> before.WithTipCS(grip) };
		}

		/// <summary>The step of a phase (null if none)</summary>
		public IBSimStep GetStep(EBPhase phase) => Steps.FirstOrDefault(a => a.Phase == phase);

		/// <summary>The direction on the shelf's floor a drag of the blank moves it: the drag's, turned into the
		/// shelf's frame, kept level</summary>
		public Vector3 GetPartAdjustDir(Vector3 drag)
		{
			var v = drag * Shelf.Xfm.GetInverse();
			v = new Vector3(v.X, v.Y, 0);
			return v.IsZero ? Vector3.Zero : v.Normalized();
		}

		protected override EBCStatus Check()
		{
			EBCStatus s = 0;
			if (Shelf == null) s |= EBCStatus.NoPallet;
			if (Cell.Gripper == null) s |= EBCStatus.NoGripper;
			else s |= Cell.Gripper.CheckHold(this, Tech);
			if (BackLight?.Item is BLightBox box && Tech.Dwg != null && !box.Fits(new Bound2(Tech.OutlinePts))) s |= EBCStatus.LightBox;
			return s;
		}
	}
}
