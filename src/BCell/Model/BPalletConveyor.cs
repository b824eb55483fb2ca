namespace Flux
{
	/// <summary>A pallet conveyor: it carries pallets in a lane (LaneWidth wide, along its X) into the cell; the pallet
	/// on top of it is a component standing on its top.</summary>
	public partial class BPalletConveyor : BCellItem
	{
		public BPalletConveyor(string name, Vector3 size, double laneWidth) : base(name, size) => LaneWidth = laneWidth;

		public double LaneWidth { get; }

		public static List<BPalletConveyor> All { get; } = [new("Pallet conveyor 3000", new(3000, 1300, 400), 1250)];

		/// <summary>The conveyors the component stands on (its middle over their floor print)</summary>
		public static IReadOnlyList<BCComponent> GetConveyorsUnderneath(BCComponent comp)
		{
			var b = comp.FloorBound;
			var mid = b.Midpoint;
			return comp.Owner?.Components.Where(a => a != comp && a.Item is BPalletConveyor && a.FloorBound.Contains(mid)).ToList() ?? [];
		}

		/// <summary>The lane the conveyors give together: the narrowest of their lanes (0: none)</summary>
		public static double GetLaneWidth(IEnumerable<BCComponent> conveyors)
			=> conveyors.Select(a => a.Item).OfType<BPalletConveyor>().Select(a => a.LaneWidth).DefaultIfEmpty(0).Min();

		/// <summary>The library's pallets that fit the lane (their narrower side within it)</summary>
		public static IEnumerable<BPallet> GetPossiblePallets(double laneWidth)
			=> BPallet.All.Where(a => Math.Min(a.Floor.Width, a.Floor.Height) <= laneWidth);
	}
}
