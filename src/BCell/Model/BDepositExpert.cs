namespace Flux
{
	/// <summary>Plans the stacking of the bent parts: the patterns the part allows, the gentlest pitch of an inclined
	/// drop, the plan's start for the deposit pallet.</summary>
	public partial class BDepositExpert
	{
		public BDepositExpert(BCellTech cell) => Cell = cell;

		public BCellTech Cell { get; }

		/// <summary>A stacking pattern offered, whether the part allows it, and the text telling why not (0: none)</summary>
		public readonly record struct Choice(EBDeposit Pattern, bool Available, int XId);

		/// <summary>The patterns: inclined ones only for parts longer than twice their width, two-part ones only when
		/// the pallet takes two piles side by side</summary>
		public List<Choice> Patterns
		{
			get
			{
				var s = Cell.PartBox.Size;
				var floor = (Cell.Deposits.FirstOrDefault()?.Shelf?.Item as IBPallet)?.Floor ?? new Bound2(0, 0, 1200, 800);
				bool twoPiles = 2 * s.X <= floor.Width || 2 * s.Y <= floor.Height;
				bool slender = Math.Max(s.X, s.Y) > 2 * Math.Min(s.X, s.Y);
				return [.. new[] { EBDeposit.Simple, EBDeposit.Alternating, EBDeposit.AlternatingBatch, EBDeposit.Weave, EBDeposit.Basket,
									EBDeposit.Manual, EBDeposit.Inclined, EBDeposit.InclinedPair }
					.Select(p => new Choice(p, p switch {
						EBDeposit.Alternating or EBDeposit.AlternatingBatch => twoPiles,
						EBDeposit.Inclined or EBDeposit.InclinedPair => slender,
						_ => true }, 0))];
			}
		}

		/// <summary>Lowers the pitch of every part of the plan to the gentlest drop allowed</summary>
		public void PitchForGentlerDrop()
		{
			foreach (var part in Cell.DPlan.Parts)
				while (part.AutoPitch()) { }
		}

		/// <summary>The next gentler pitch (radians) for an inclined drop: 5° steps down to 10°</summary>
		public static double PitchForGentlerDrop(double pitch)
		{
			double min = 10 * Math.PI / 180, step = 5 * Math.PI / 180;
			return pitch - step < min ? Math.Min(pitch, min) : pitch - step;
		}

		/// <summary>Fits the plan to the pallet: as many parts along X and Y as the floor takes with the gaps, its layers no more than its stack height takes</summary>
		public void Initialize()
		{
			var plan = Cell.DPlan;
			var s = Cell.PartBox.Size;
			var floor = (Cell.Deposits.FirstOrDefault()?.Shelf?.Item as IBPallet)?.Floor ?? new Bound2(0, 0, 1200, 800);
			int nx = Math.Max(1, (int)((floor.Width + plan.XYGap.X) / (s.X + plan.XYGap.X)));
			int ny = Math.Max(1, (int)((floor.Height + plan.XYGap.Y) / (s.Y + plan.XYGap.Y)));
			int nz = Cell.Deposits.FirstOrDefault()?.Shelf?.Item is BPallet p ? Math.Min(plan.Qty.Z, (int)(p.StackHeight / Cell.PartBox.Size.Z)) : plan.Qty.Z;
			plan.Qty = new NPoint3(nx, ny, Math.Max(nz, 1));
			plan.Hull = Pline.MakeRectangle(floor.XMin, floor.YMin, floor.XMin + nx * s.X + (nx - 1) * plan.XYGap.X, floor.YMin + ny * s.Y + (ny - 1) * plan.XYGap.Y);
		}
	}
}
