namespace Flux
{
	/// <summary>Trying a bend in another setup.</summary>
	public partial class BendOp
	{
		/// <summary>Can the bend be made in setup: in station (-1: any station) a punch and a die cover all its spans where
		/// it lies now; with addMounts, tools for it are added to the setup where no station can (they are left there).
		/// Unless testOnly the bend is then made in that setup and station.</summary>
		public bool TrySetup(BendSetup setup, int station, bool testOnly, bool addMounts)
		{
			if (setup == null) return false;
			bool fits(List<BendMount> g) => XSpans.All(s => g.Any(m => m.Tool is BPunch && m.Covers(s.Min + MappingX, s.Max + MappingX))
														 && g.Any(m => m.Tool is BDie && m.Covers(s.Min + MappingX, s.Max + MappingX)));
			var groups = setup.StationGroups;
			int found = station >= 0 ? (station < groups.Count && fits(groups[station]) ? station : -1) : groups.FindIndex(fits);
			if (found < 0 && addMounts)
			{
				int err = 0;
				var die = setup.AddMount(BTool.EKind.Die, this, ref err);
				var punch = die == null ? null : setup.AddMount(BTool.EKind.Punch, this, ref err);
				if (punch == null)
				{	if (die != null) setup.Mounts.Remove(die);
					return false;
				}
				found = setup.StationGroups.FindIndex(fits);
			}
			if (found < 0) return false;
			if (!testOnly) DoAssignSetup(setup, found);
			return true;
		}
	}
}
