namespace Flux
{
	public partial class BendSetup
	{
		/// <summary>How a tool can take another's place: directly (the same join), through one of the adapters, or not</summary>
		public enum EAdapt { Direct, Adapter, Unable }

		/// <summary>The least opening (mm) kept between the punch and die stacks with the ram open: room for the sheet
		/// and its lift</summary>
		public double MinAirGap => 10 + 2 * (Owner?.Thickness ?? 0);

		/// <summary>How tool can take from's place: Direct when its top join is from's, Adapter when one of the holders
		/// takes it on what held from, else Unable</summary>
		public EAdapt GetAdaptCode(IEnumerable<BAdapter> holders, BTool from, BTool tool)
		{
			if (tool.IsUpper != from.IsUpper) return EAdapt.Unable;
			if (tool.TopValency == from.TopValency) return EAdapt.Direct;
			return holders.Any(h => h.IsUpper == tool.IsUpper && h.BottomValency == tool.TopValency && h.TopValency == from.TopValency)
				? EAdapt.Adapter : EAdapt.Unable;
		}

		/// <summary>Replaces the mounts (of one or more setups) by mounts of tool, with the adapters the brake can use, as
		/// the mount panel replaces a tool (the tool dialog's choice)</summary>
		public static void ReplaceTools(BendTech tech, IEnumerable<BendMount> mounts, BTool tool)
		{
			var adapters = tech.Inventory.Tools.OfType<BAdapter>().Where(a => tech.BMachine.CanUse(a)).OrderBy(a => a.Height).ToList();
			foreach (var g in mounts.GroupBy(a => a.Setup).ToList())
				g.Key.ReplaceTools([.. g], adapters, [], [.. g.SelectMany(a => g.Key.GetAdapterMounts(a))], [], tool);
			tech.CodeDirty = true;
		}

		/// <summary>Replaces the mounts by mounts of tool as long and in the same places (the new mounts go to mounts2).
		/// Where tool needs an adapter, one of the adapters is put under it (its place goes to added); the adapters
		/// under the old mounts (ext) stay when they take the new tool, else they go. Mounts that cannot be made up
		/// from the stock stay.</summary>
		public void ReplaceTools(BendMount[] mounts, List<BAdapter> adapters, List<BendMount> mounts2, BendMount[] ext,
								 Dictionary<BendMount, Point3> added, BTool tool)
		{
			foreach (var old in mounts)
			{
				var code = GetAdaptCode(adapters, old.Tool, tool);
				if (code == EAdapt.Unable) continue;
				var m = BendMount.Compose(tool, this, old, (int) Math.Round(old.Length), EMountFlags.IndexLeft);
				if (m == null) continue;
				m.MountPt = new Point3(old.MountPt.X, old.MountPt.Y, old.MountPt.Z);
				m.IsFlipped = old.IsFlipped && tool.CanFlip;
				Mounts.Remove(old);
				Mounts.Add(m);
				mounts2.Add(m);
				if (code == EAdapt.Adapter)
				{
					var holder = adapters.First(h => h.IsUpper == tool.IsUpper && h.BottomValency == tool.TopValency && h.TopValency == old.Tool.TopValency);
					var am = BendMount.Compose(holder, this, old, (int) Math.Round(old.Length), EMountFlags.IndexLeft);
					if (am != null)
					{
						am.MountPt = old.MountPt;
						m.MountPt = m.MountPt.Move(0, 0, tool.IsUpper ? -holder.Height : holder.Height);
						Mounts.Add(am);
						added[am] = am.MountPt;
					}
				}
			}
			foreach (var a in ext)
				if (!GetDownstreamMounts(a).Any(d => d.Tool == tool && a.Tool.BottomValency == tool.TopValency))
					Mounts.Remove(a);
			Owner?.Validate();
		}
	}
}
