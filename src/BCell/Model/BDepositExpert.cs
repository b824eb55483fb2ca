namespace Flux
{
	/// <summary>Plans the stacking of the bent parts: the patterns the part allows, the gentlest pitch of an inclined
	/// drop, the plan's start for the deposit pallet.</summary>
	public class BDepositExpert
	{
		public BDepositExpert(BCellTech cell) => Cell = cell;

		public BCellTech Cell { get; }

		/// <summary>The patterns for the part: inclined ones only for parts longer than twice their width, two-part
		/// ones only when the pallet takes two piles side by side</summary>
		public List<EBDeposit> Patterns
		{
			get
			{
				var s = Cell.PartBox.Size;
				var floor = (Cell.Deposits.FirstOrDefault()?.Shelf?.Item as IBPallet)?.Floor ?? new Bound2(0, 0, 1200, 800);
				var list = new List<EBDeposit> { EBDeposit.Simple, EBDeposit.Weave, EBDeposit.Basket, EBDeposit.Manual };
				if (2 * s.X <= floor.Width || 2 * s.Y <= floor.Height) list.InsertRange(1, [EBDeposit.Alternating, EBDeposit.AlternatingBatch]);
				if (Math.Max(s.X, s.Y) > 2 * Math.Min(s.X, s.Y)) list.AddRange([EBDeposit.Inclined, EBDeposit.InclinedPair]);
				return list;
			}
		}

		/// <summary>The next gentler pitch (radians) for an inclined drop: 5° steps down to 10°</summary>
		public static double PitchForGentlerDrop(double pitch)
		{
			double min = 10 * Math.PI / 180, step = 5 * Math.PI / 180;
			return pitch - step < min ? Math.Min(pitch, min) : pitch - step;
		}

		/// <summary>Fits the plan to the pallet: as many parts along X and Y as the floor takes with the gaps</summary>
		public void Initialize()
		{
			var plan = Cell.DPlan;
			var s = Cell.PartBox.Size;
			var floor = (Cell.Deposits.FirstOrDefault()?.Shelf?.Item as IBPallet)?.Floor ?? new Bound2(0, 0, 1200, 800);
			int nx = Math.Max(1, (int)((floor.Width + plan.XYGap.X) / (s.X + plan.XYGap.X)));
			int ny = Math.Max(1, (int)((floor.Height + plan.XYGap.Y) / (s.Y + plan.XYGap.Y)));
			plan.Qty = new NPoint3(nx, ny, Math.Max(plan.Qty.Z, 1));
			plan.Hull = Pline.MakeRectangle(floor.XMin, floor.YMin, floor.XMin + nx * s.X + (nx - 1) * plan.XYGap.X, floor.YMin + ny * s.Y + (ny - 1) * plan.XYGap.Y);
		}
	}
}
