namespace Flux
{
	/// <summary>The pallets parts may be deposited on.</summary>
	public partial class BDepositExpert
	{
		/// <summary>The library's pallets (and storages, withStorage) parts may be stacked on; fitting: only those that
		/// take the pattern and whose floor takes the part (either way round)</summary>
		public IBPallet[] GetIPallets(bool fitting, bool withStorage)
		{
			IEnumerable<IBPallet> all = withStorage ? [.. BPallet.All, .. BStorage.All] : BPallet.All;
			var s = Cell.PartBox.Size;
			return all.Where(a => !fitting || (a is not BPallet p || p.CanUseForDeposit(Cell.DPlan.Pattern))
				&& (s.X <= a.Floor.Width && s.Y <= a.Floor.Height || s.Y <= a.Floor.Width && s.X <= a.Floor.Height)).ToArray();
		}

		/// <summary>The deposit shelf with the pallet: the deposits' shelf when it holds it, else another free
		/// component of the cell holding it, else one placed anew; the plan is fitted to it</summary>
		public BCComponent AddPallet(IBPallet pallet)
		{
			var item = (BCellItem)pallet;
			var shelf = Cell.Deposits.FirstOrDefault()?.Shelf;
			var comp = shelf?.Item == item ? shelf : Cell.Components.FirstOrDefault(a => a.Item == item && !a.ForPickup);
			if (comp == null) Cell.Components.Add(comp = BCComponent.AutoPlace(Cell, item));
			foreach (var d in Cell.Deposits) d.Shelf = comp;
			Initialize();
			return comp;
		}

		/// <summary>Starts the deposit on the pallet afresh (fresh: on a newly placed one) and fits the plan to it</summary>
		public BCComponent Initialize(bool fresh, IBPallet pallet)
		{
			if (!fresh) return AddPallet(pallet);
			var comp = BCComponent.AutoPlace(Cell, (BCellItem)pallet);
			Cell.Components.Add(comp);
			foreach (var d in Cell.Deposits) d.Shelf = comp;
			Initialize();
			return comp;
		}
	}
}
