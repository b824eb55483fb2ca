namespace Flux
{
	/// <summary>What the bending view edits: the current op, a multiple selection of ops, dragging, the backgauge surfaces.</summary>
	public partial class BendTech
	{
		/// <summary>The op the simulation shows (in a robot cell's stage the bend it comes before, after the last the
		/// last: the brake is set up for it); setting it goes to its first step</summary>
		public BendOp SimOp
		{
			get => SimStage as BendOp ?? IStages.Skip(Math.Max(mFrame.Stage, 0)).OfType<BendOp>().FirstOrDefault() ?? Ops.LastOrDefault();
			set { if (value != null && Ops.Contains(value)) Frame = new SFrame(value); }
		}

		/// <summary>The ops selected together (null when fewer than two are)</summary>
		public List<BendOp> MultiSel
		{
			get { var ops = SelStages.Select(a => IStages[a]).OfType<BendOp>().ToList(); return ops.Count > 1 ? ops : null; }
		}

		/// <summary>A mount is being dragged (the checks wait for the drop)</summary>
		public bool Dragging
		{
			get => mDragging;
			set { if (mDragging == value) return; mDragging = value; if (!value) Validate(); }
		}
		bool mDragging;

		/// <summary>Asks the views to redraw the setup (mounts moved)</summary>
		public void Redraw() => PFire(EProp.Positions);

		/// <summary>The clamps of the setups may be edited (the brake has clamps to place)</summary>
		public bool CanEditClamps => BMachine?.ClampCount > 0;

		/// <summary>The backgauge fingers retract in more than one move (a modular backgauge)</summary>
		public bool HasBGTrajectory => BMachine?.BGSystem == BendMachine.EBGSystem.Modular;

		/// <summary>The surfaces of finger n the sheet may lie against, bottom up</summary>
		public IEnumerable<string> GetBGSurfNames(int n)
			=> BMachine == null || n < 0 || n >= BMachine.BGCount ? [] : BMachine.Gauges[n].Surfaces;
	}
}
