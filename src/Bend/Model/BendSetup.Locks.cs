namespace Flux
{
	/// <summary>The room the setup's mounts take: its box, the zones a dragged mount may not enter, and locked mounts
	/// kept with the mounts they are locked to.</summary>
	public partial class BendSetup
	{
		/// <summary>The box of the mounts: X along the table, Y across the tools, Z from the lowest die foot to the top of the punches</summary>
		public Bound3 Bound
		{
			get
			{
				if (Mounts.Count == 0) return new Bound3(0, 0, 0, 0, 0, 0);
				double dies = Mounts.Where(a => !a.IsUpper).Select(a => a.Tool.Height).DefaultIfEmpty(0).Max();
				double punches = Mounts.Where(a => a.IsUpper).Select(a => a.Tool.Height).DefaultIfEmpty(0).Max();
				return new Bound3(Mounts.Min(a => a.XSpan.Min), -50, 0, Mounts.Max(a => a.XSpan.Max), 50, dies + punches);
			}
		}

		/// <summary>Moves the mounts locked to m (and the one m is locked to) to m's centre</summary>
		public void AdjustLockedMount(BendMount m)
		{
			foreach (var o in Mounts.Where(a => a != m && (a.LockedMount == m || m.LockedMount == a)))
				o.MountPt = new Point3(m.MountPt.X, o.MountPt.Y, o.MountPt.Z);
		}

		/// <summary>The spans along the table the mounts may not enter: those of the other mounts of the same kind (upper
		/// or lower) not locked to them</summary>
		public List<DRange> GetBlockZones(IEnumerable<BendMount> mounts)
		{
			var moving = mounts.SelectMany(a => a.LockedMounts).ToHashSet();
			return Mounts.Where(a => !moving.Contains(a) && moving.Any(b => b.IsUpper == a.IsUpper))
						 .Select(a => new DRange(a.XSpan.Min, a.XSpan.Max)).ToList();
		}
	}
}
