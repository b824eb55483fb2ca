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
		/// <summary>The hold the part arrives in (the last regrip's, else the pickup's)</summary>
		public Matrix3		GripperHoldXfm => (Cell.Regrips.LastOrDefault() as IGripSource ?? Cell.Pickup as IGripSource)?.GripperHoldXfm ?? Cell.DefaultHold();

		/// <summary>The part's place on the stack: the plan's, on the shelf's floor</summary>
		public Matrix3 PartXfm
		{
			get
			{
				var plan = Cell.DPlan;
				int n = Math.Min(SimIndex, Math.Max(plan.CParts(NDeposit) - 1, 0));
				var floor = Shelf?.Item is IBPallet p ? p.Floor : new Bound2(0, 0, 1200, 800);
				var xfm = plan.PartXfm(NDeposit, n, Cell.PartBox, floor);
				return Shelf == null ? xfm : xfm * Matrix3.Translation(Vector3.ZAxis * Shelf.FloorHeight) * Shelf.Xfm;
			}
		}

		protected override IEnumerable<EBPhase> BasePhases => [EBPhase.Pre, EBPhase.OnDock, EBPhase.Opened, EBPhase.End];

		protected override BRobotPose PoseFor(EBPhase phase, BRobotPose before)
		{
			var grip = (GripperHoldXfm * PartXfm).ToCS();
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
				if (layers * Cell.PartBox.ZMax > p.StackHeight) s |= EBCStatus.StackTooHigh;
				if (!plan.Fits(NDeposit, Cell.PartBox, p.Floor)) s |= EBCStatus.DepositOff;
			}
			return s;
		}
	}
}
