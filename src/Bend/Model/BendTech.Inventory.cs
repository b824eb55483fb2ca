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
				.Where(s => s.Mounts.GroupBy(m => m.Tool).Any(g => StockShort(g, g.Key))).ToList();
			Validate();
			CodeDirty = true;
		}

		/// <summary>Do the mounts of tool use more pieces of a length than its stock holds?</summary>
		static bool StockShort(IEnumerable<BendMount> mounts, BTool tool)
			=> mounts.SelectMany(m => m.Pieces).GroupBy(p => (int) Math.Round(p.Length)).Any(n => n.Count() > tool.Stock.GetValueOrDefault(n.Key));

		/// <summary>What the setup check finds wrong with a tool of the setups: none of it in stock, a setup needs more of
		/// its pieces than the stock holds (not with the inventory taken as endless), a bend made with it is over its load</summary>
		public EBATIssue GetToolIssue(BTool tool)
		{
			var issue = EBATIssue.None;
			if (!Settings.InfiniteBInventory && tool.InventoryLen == 0) issue |= EBATIssue.KNoRes;
			if (!Settings.InfiniteBInventory && Setups.Any(s => StockShort(s.Mounts.Where(m => m.Tool == tool), tool))) issue |= EBATIssue.KStockTooSmall;
			if (tool.MaxLoad > 0 && ValidOps.Any(a => (a.UsedPunch == tool || a.UsedDie == tool) && a.BendingForce > tool.MaxLoad * a.BendLength / 1000))
				issue |= EBATIssue.KOverweight;
			return issue;
		}
	}
}
