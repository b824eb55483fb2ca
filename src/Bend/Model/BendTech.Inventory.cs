namespace Flux
{
	public partial class BendTech
	{
		/// <summary>The setups whose mounts use more pieces of a length than the stock holds (none when the inventory is
		/// taken as endless)</summary>
		public List<BendSetup> StockShortSetups { get; private set; } = [];

		/// <summary>Checks the setups' mounts against the stock again (after the inventory or its setting changed)</summary>
		public void RedoInventoryCheck()
		{
			StockShortSetups = Settings.InfiniteBInventory ? [] : Ops.Select(a => a.Setup).Where(a => a != null).Distinct()
				.Where(s => s.Mounts.GroupBy(m => m.Tool).Any(g => g.SelectMany(m => m.Pieces).GroupBy(p => (int) Math.Round(p.Length))
					.Any(n => n.Count() > g.Key.Stock.GetValueOrDefault(n.Key)))).ToList();
			Validate();
			CodeDirty = true;
		}
	}
}
