namespace Flux
{
	/// <summary>Works on the tooling of a part's bending as a whole: setups merged into one.</summary>
	public partial class BendTooler
	{
		readonly BendTech mTech;

		public BendTooler(BendTech tech) => mTech = tech;

		/// <summary>Puts the mounts of setup b into a and makes b's bends there. The mounts stay where they are (they must
		/// not overlap a's of the same side), or with shift b's stations come right of a's, the gap StationGap between, and
		/// b's bends move with them. Fails (null, result Failed) if mounts overlap, the merged setup is longer than the table,
		/// or a tool's pieces in both setups are more than its stock.</summary>
		public BendSetup TryMergeSetups(BendSetup a, BendSetup b, bool shift, out EResult result)
		{
			result = EResult.Failed;
			if (a == null || b == null || a == b || b.Mounts.Count == 0) return null;
			double dx = !shift || a.Mounts.Count == 0 ? 0 : a.Mounts.Max(m => m.XSpan.Max) + BendSetup.StationGap - b.Mounts.Min(m => m.XSpan.Min);
			var added = b.Mounts.Select(m => m.Clone(a, dx)).ToList();
			if (added.Any(n => a.Mounts.Any(m => m.IsUpper == n.IsUpper && m.XSpan.Overlaps(n.XSpan))))
				return null;
			var all = a.Mounts.Concat(added).ToList();
			double table = mTech.BMachine?.TableLength ?? double.MaxValue;
			if (all.Max(m => m.XSpan.Max) - all.Min(m => m.XSpan.Min) > table + 1e-6)
				return null;
			foreach (var g in all.GroupBy(m => m.Tool))
				foreach (var n in g.SelectMany(m => m.Pieces).GroupBy(p => (int)Math.Round(p.Length)))
					if (n.Count() > g.Key.Stock.GetValueOrDefault(n.Key))
						return null;

			var ops = mTech.Ops.Where(o => o.Setup == b).ToList();
			var groups = b.StationGroups;
			var keys = ops.Select(o => o.NStation >= 0 && o.NStation < groups.Count ? added[b.Mounts.IndexOf(groups[o.NStation][0])] : null).ToList();
			a.Mounts.AddRange(added);
			groups = a.StationGroups;
			for (int i = 0; i < ops.Count; i++)
			{
				ops[i].Setup = a;
				ops[i].NStation = keys[i] == null ? -1 : groups.FindIndex(g => g.Contains(keys[i]));
				if (dx != 0) ops[i].SetMappingX(ops[i].MappingX + dx);
			}
			mTech.CodeDirty = true;
			result = EResult.OK;
			return a;
		}
	}
}
