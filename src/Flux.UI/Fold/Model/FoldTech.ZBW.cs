namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The four ZBW blade carriers (see FZBWCarrier) and whether each is fitted</summary>
		public FZBWCarrier[] ZBWCarriers
		{
			get
			{
				var c = Settings.ZBWConfig;
				c.Sanitize();
				return Enumerable.Range(0, 4).Select(i => new FZBWCarrier(i, c.ZBWInstalled && i < c.ZBWCarriers)).ToArray();
			}
		}

		/// <summary>The fitted carriers for folds of that direction</summary>
		public FZBWCarrier[] ZBWCarriersFor(bool downFold) => ZBWCarriers.Where(a => a.Installed && a.IsDownFold == downFold).ToArray();

		/// <summary>The closest the two carriers of a direction come to each other (mm)</summary>
		public float MinZBWCarrierGap(bool downFold) => downFold ? Settings.ZBWMinGapDown : Settings.ZBWMinGapUp;

		/// <summary>Puts the new mount in place of the old one in every fold using it</summary>
		public void ReplaceZBWMount(ZBWMount old, ZBWMount mount)
		{
			foreach (var op in Ops)
			{
				int i = Array.IndexOf(op.ZBWMounts, old);
				if (i < 0) continue;
				op.ZBWMounts = op.ZBWMounts.Select(a => a == old ? mount : a).ToArray();
			}
			CodeDirty = true;
		}
	}
}
