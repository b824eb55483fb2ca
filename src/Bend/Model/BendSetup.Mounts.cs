namespace Flux
{
	/// <summary>How the setup's mounts stack (adapters under the tools they carry) and mounts no bend uses removed.</summary>
	public partial class BendSetup
	{
		/// <summary>The adapters m stands on: adapters on m's side of the brake under its span, nearer the beam than m</summary>
		public List<BendMount> GetAdapterMounts(BendMount m)
			=> Mounts.Where(a => a != m && a.Tool is BAdapter && a.IsUpper == m.IsUpper && a.XSpan.Overlaps(m.XSpan)
							  && (m.Tool is not BAdapter || Math.Abs(a.MountPt.Z) < Math.Abs(m.MountPt.Z))).ToList();

		/// <summary>What the adapter carries: mounts on its side over its span, farther from the beam than it</summary>
		public List<BendMount> GetDownstreamMounts(BendMount adapter)
			=> Mounts.Where(a => a != adapter && a.IsUpper == adapter.IsUpper && a.XSpan.Overlaps(adapter.XSpan)
							  && (a.Tool is not BAdapter || Math.Abs(a.MountPt.Z) > Math.Abs(adapter.MountPt.Z))).ToList();

		/// <summary>Removes the stations no bend of the owner makes in this setup (the bends keep their stations)</summary>
		public void RemoveUnusedMounts()
		{
			var groups = StationGroups;
			var ops = (Owner?.Ops ?? []).Where(a => a.Setup == this).ToList();
			var keys = ops.Select(a => a.NStation >= 0 && a.NStation < groups.Count ? groups[a.NStation][0] : null).ToList();
			var used = ops.Where(a => a.NStation >= 0 && a.NStation < groups.Count).SelectMany(a => groups[a.NStation]).ToHashSet();
			Mounts.RemoveAll(a => !used.Contains(a));
			groups = StationGroups;
			for (int i = 0; i < ops.Count; i++)
				if (keys[i] != null) ops[i].NStation = groups.FindIndex(g => g.Contains(keys[i]));
		}
	}
}
