namespace Flux
{
	/// <summary>Sets up the pickup: the pallets blanks may be picked from, the shelf, the blank's place on it and the
	/// camera's pictures.</summary>
	public partial class PickupExpert(BCellTech cell)
	{
		public BCellTech Cell { get; } = cell;

		/// <summary>The library's pallets and storages blanks may be picked from; fitting: only those whose floor takes
		/// the blank (either way round)</summary>
		public IBPallet[] GetPallets(bool fitting)
		{
			IEnumerable<IBPallet> all = [.. BPallet.All.Where(a => a.CouldPickup), .. BStorage.All];
			var blank = BCellUtil.Outline(Cell.Tech)?.Bound;
			return all.Where(a => !fitting || blank is not { } b || Fits(a.Floor, b)).ToArray();
		}

		static bool Fits(Bound2 floor, Bound2 b)
			=> b.Width <= floor.Width && b.Height <= floor.Height || b.Height <= floor.Width && b.Width <= floor.Height;

		/// <summary>The component to pick from with the pallet: the pickup's shelf when it holds it, else (unless
		/// fresh) another component of the cell holding it, else one placed anew</summary>
		public BCComponent AddPallet(bool fresh, IBPallet pallet)
		{
			var item = (BCellItem)pallet;
			var shelf = Cell.Pickup?.Shelf;
			if (shelf?.Item == item) return shelf;
			var comp = fresh ? null : Cell.Components.FirstOrDefault(a => a.Item == item && !a.ForDeposit);
			if (comp == null) Cell.Components.Add(comp = BCComponent.AutoPlace(Cell, item));
			return comp;
		}

		/// <summary>Lays the blank in the middle of the pickup shelf's floor</summary>
		public void PlaceBlankOnPallet()
		{
			var p = Cell.Pickup;
			if (p?.Shelf?.Item is not IBPallet pal || BCellUtil.Outline(Cell.Tech) is not { } outline) return;
			var d = pal.Floor.Midpoint - outline.Bound.Midpoint;
			p.PartRestXfm = Matrix3.Translation(new Vector3(d.X, d.Y, 0));
			p.Dirty();
		}

		/// <summary>Takes the camera's pictures afresh for the blank's new place (as many as there were)</summary>
		public void AddPickupImages()
		{
			var p = Cell.Pickup;
			if (p == null) return;
			int n = p.Images.Length;
			p.Images = [];
			for (int i = 0; i < n; i++) p.AddImage();
		}
	}
}
