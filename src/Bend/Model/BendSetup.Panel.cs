namespace Flux
{
	public partial class BendSetup
	{
		/// <summary>A number naming the setup in the program and its files</summary>
		public int UID => mUID == 0 ? mUID = ++sLastUID : mUID;
		int mUID;
		static int sLastUID;

		/// <summary>Turns the Z-bend station of mount bm end for end: its punches and dies are flipped (an offset tool's
		/// step to the other side) and the bends made there are rechecked</summary>
		public void FlipZBendStation(BendMount bm)
		{
			var station = StationGroups.FirstOrDefault(g => g.Contains(bm));
			if (station == null) return;
			foreach (var m in station) m.IsFlipped = !m.IsFlipped;
			foreach (var op in Owner.Ops.Where(a => a.Setup == this && a.IsZBend))
			{
				op.IsZBendRotated = !op.IsZBendRotated;
				op.DoPositionGauges(null);
			}
		}
	}

	public abstract partial class BTool
	{
		/// <summary>Does the name match the tool's (case and spaces ignored)?</summary>
		public bool NameMatch(string name)
			=> name != null && string.Equals(Name.Replace(" ", ""), name.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
	}
}
