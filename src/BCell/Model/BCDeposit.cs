namespace Flux
{
	/// <summary>The robot lays the bent part on the stack: above its place in the deposit plan, down onto it, the
	/// gripper lets go and lifts away. NDeposit: which of the plan's parts (the plan may alternate parts).</summary>
	public partial class BCDeposit : BCStage
	{
		public BCDeposit(BCellTech cell, BCComponent shelf, int nDeposit) : base(cell)
		{
			Shelf = shelf;
			NDeposit = nDeposit;
		}

		public override string NavTag => Cell.Deposits.Count > 1 ? $"D{NDeposit + 1}" : "D";
		public BCComponent	Shelf		{ get; set; }
		public int			NDeposit	{ get; set; }
		/// <summary>Which part of the stack is shown (int.MaxValue: the last)</summary>
		public int			SimIndex	{ get; set; } = int.MaxValue;
		/// <summary>The regrip that comes just before the deposit (null: none)</summary>
		public BCRegrip		Regrip		=> RegripId == -1 ? null : Cell.Regrips.FirstOrDefault(a => a.PreDeposit && a.UID == RegripId) ?? Cell.Regrips.LastOrDefault(a => a.PreDeposit);
		/// <summary>The UID of the regrip chosen before the deposit (-1: none; no such: the last one before it)</summary>
		public int			RegripId	{ get; set; } = -1;
		/// <summary>The part is laid with the changer's second gripper</summary>
		public bool			AltGripper	{ get; set; }
		/// <summary>The hold the part arrives in (the last regrip's in the bend order, not one another deposit has chosen, else the pickup's; on the flat part)</summary>
		public Matrix3		GripperHoldXfm => GetGripSource(EBPhase.Pre)?.GripperHoldXfm ?? Cell.DefaultHold();

		/// <summary>The part's place on the stack: the plan's, on the shelf's floor; turned over in its box when held from
		/// the flat's bottom face (the gripper lays it from above)</summary>
		public Matrix3 PartXfm => Place(false);
		/// <summary>The part as the gripper lets it go: the plan's DropXfm (tilted by its pitch, its Height above the place)</summary>
		public Matrix3 DropXfm => Place(true);

		Matrix3 Place(bool drop)
		{
			var plan = Cell.DPlan;
			int n = Math.Min(SimIndex, Math.Max(plan.CParts(NDeposit) - 1, 0));
			var floor = Shelf?.Item is IBPallet p ? p.Floor : new Bound2(0, 0, 1200, 800);
			var xfm = drop ? plan.DropXfm(NDeposit, n, Cell.PartBox, floor) : plan.PartXfm(NDeposit, n, Cell.PartBox, floor);
			if (BCellUtil.HoldFace(GripperHoldXfm) < 0) xfm = BCellUtil.TurnOver(Cell.PartBox) * xfm;
			return Shelf == null ? xfm : xfm * Matrix3.Translation(Vector3.ZAxis * Shelf.FloorHeight) * Shelf.Xfm;
		}

		/// <summary>The steps are built anew once the part is let go elsewhere (a setting of the deposit panel: the plan, the
		/// part shown) or the deposit before, where the robot comes from, was built anew</summary>
		protected override object BuiltFor => (DropXfm.ToCS(), Cell.Deposits.IndexOf(this) is var i and > 0 ? Cell.Deposits[i - 1].Steps : null);

		/// <summary>The part laid; then, with separator sheets, a sheet picked from its stack (Stock) and laid on the part (Rotate3)</summary>
		protected override IEnumerable<EBPhase> BasePhases => SeparatorInfo is { Mode: not BSeparatorInfo.EMode.Off }
			? [EBPhase.Pre, EBPhase.OnDock, EBPhase.Opened, EBPhase.End, EBPhase.Stock, EBPhase.Rotate3] : [EBPhase.Pre, EBPhase.OnDock, EBPhase.Opened, EBPhase.End];

		protected override BRobotPose PoseFor(EBPhase phase, BRobotPose before)
		{
			if (phase is EBPhase.Stock or EBPhase.Rotate3)
			{
				// the gripper (pointing down) at its place on the sheet, the sheet at its place on a stack's top
				var info = SeparatorInfo;
				var hold = Matrix3.To(new CoordSystem(Point3.Zero, Vector3.XAxis, -Vector3.YAxis)) * Matrix3.To(info.GripperCS);
				if (phase == EBPhase.Stock)
					return before.WithTipCS((hold * Matrix3.To(info.PickPos) * Matrix3.Translation(Vector3.ZAxis * info.Pallet.FloorHeight) * info.Pallet.Xfm).ToCS());
				var drop = (hold * Matrix3.To(info.DropPos) * (Shelf?.Xfm ?? Matrix3.Identity)).ToCS();
				return before.WithTipCS(drop.WithOrg(drop.Org with { Z = (Cell.PartBox.Midpoint * PartXfm).Z + Cell.PartBox.Size.Z / 2 }));
			}
			var grip = (BCellUtil.BentHold(Tech, GripperHoldXfm) * DropXfm).ToCS();
			return phase is EBPhase.Pre or EBPhase.End ? before.WithTipCS(grip.WithOrg(grip.Org - grip.VecZ * 300)) : before.WithTipCS(grip);
		}

		protected override EBCStatus Check()
		{
			EBCStatus s = 0;
			if (Shelf == null) return EBCStatus.NoDeposit;
			if (Shelf.Item is BPallet p)
			{
				var plan = Cell.DPlan;
				int layers = plan.Qty.Z;
				if (layers * Cell.PartBox.Size.Z > p.StackHeight) s |= EBCStatus.StackTooHigh;
				if (!plan.Fits(NDeposit, Cell.PartBox, p.Floor)) s |= EBCStatus.DepositOff;
			}
			return s;
		}
	}
}
