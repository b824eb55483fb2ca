namespace Flux
{
	/// <summary>The pallet riding on conveyors.</summary>
	public partial class BPalletConveyor
	{
		/// <summary>Do the conveyors run side by side as one lane pair (same heading, their lanes level and aligned
		/// along the run)? aligned; laneWid: the lane a pallet across them has (the span over both; 0 when not aligned)</summary>
		public static (bool aligned, double laneWid) CheckAlignment(IReadOnlyList<BCComponent> conveyors)
		{
			if (conveyors.Count != 2 || conveyors.Any(a => a.Item is not BPalletConveyor)) return (false, 0);
			var (a, b) = (conveyors[0], conveyors[1]);
			var (ba, bb) = (a.FloorBound, b.FloorBound);
			if (a.NHeading % 180 != b.NHeading % 180 || Math.Abs(a.FloorZ - b.FloorZ) > 1) return (false, 0);
			bool alongX = a.NHeading % 180 == 0;
			bool aligned = alongX ? Math.Abs(ba.XMin - bb.XMin) < 1 && Math.Abs(ba.XMax - bb.XMax) < 1
								  : Math.Abs(ba.YMin - bb.YMin) < 1 && Math.Abs(ba.YMax - bb.YMax) < 1;
			if (!aligned) return (false, 0);
			double span = alongX ? Math.Max(ba.YMax, bb.YMax) - Math.Min(ba.YMin, bb.YMin) : Math.Max(ba.XMax, bb.XMax) - Math.Min(ba.XMin, bb.XMin);
			return (true, span);
		}

		/// <summary>The pallet standing on the conveyor (null: none)</summary>
		public static BCComponent GetPalletOnTop(BCComponent conveyor)
			=> conveyor.Owner?.Components.FirstOrDefault(a => a.Item is BPallet && GetConveyorsUnderneath(a).Contains(conveyor));

		/// <summary>Puts the pallet on the conveyors, in the middle of their lane, on their top: old, the pallet that
		/// stood there (to be removed); nw, the new one (null: none asked)</summary>
		public static (BCComponent old, BCComponent nw) CreatePalletOnTop(IReadOnlyList<BCComponent> conveyors, BPallet pallet)
		{
			if (conveyors.Count == 0) return (null, null);
			var old = conveyors.Select(GetPalletOnTop).FirstOrDefault(a => a != null);
			if (pallet == null) return (old, null);
			var cell = conveyors[0].Owner;
			var b = new Bound2(conveyors.Select(a => a.FloorBound));
			double top = conveyors.Max(a => a.FloorZ + a.Item.Size.Z);
			var s = pallet.Size;
			var mid = b.Midpoint;
			var cs = new CoordSystem(new Point3(mid.X - s.X / 2, mid.Y - s.Y / 2, top));
			return (old, new BCComponent(cell, pallet, cs));
		}
	}
}
