namespace Flux
{
	/// <summary>Mounts that move together (a blade hanging in another tool's window), the horns at a mount's ends and
	/// the angle sensors in its pieces.</summary>
	public partial class BendMount
	{
		/// <summary>The mount this one is locked to (it moves with it), or null</summary>
		public BendMount	LockedMount	{ get; set; }

		/// <summary>This mount and those locked to it or it to them</summary>
		public List<BendMount> LockedMounts
			=> (Setup?.Mounts ?? []).Where(a => a == this || a.LockedMount == this || LockedMount == a).DefaultIfEmpty(this).Distinct().ToList();

		public bool		HasLeftEar	=> Pieces.Count > 0 && Pieces[0].Kind == BTool.EPiece.L;
		public bool		HasRightEar	=> Pieces.Count > 0 && Pieces[^1].Kind == BTool.EPiece.R;

		/// <summary>A blade hanging in a window, or a window holding blades (its locked mounts move with it)</summary>
		public bool		IsBladeWindowTool => Tool.TopValency.IsBlade() || Tool.BottomValency == EBValency.Window;

		/// <summary>The pair of angle sensors mounted in the tool (null: none chosen)</summary>
		public BSensorPair SensorPair	{ get; set; }

		/// <summary>The pieces with n of them carrying angle sensors (the n longest, unwindow: a single sensor piece in the
		/// middle), pair the sensor pair wanted; null if that is what the mount has. locked: new pieces of locked mounts (none
		/// change here)</summary>
		public List<BTool.Piece> Resensored(int n, out Dictionary<BendMount, List<BTool.Piece>> locked, BSensorPair pair, bool unwindow)
		{
			locked = [];
			if (pair != null) SensorPair = pair;
			var pieces = Pieces.ToList();
			n = Math.Clamp(n, 0, pieces.Count);
			var pick = unwindow && n == 1 ? [pieces.Count / 2]
					 : pieces.Select((p, i) => (p, i)).OrderByDescending(a => a.p.Length).Take(n).Select(a => a.i).ToList();
			var result = pieces.Select((p, i) => new BTool.Piece(p.Length, pick.Contains(i) ? BTool.EPiece.ACB : p.Kind == BTool.EPiece.ACB ? BTool.EPiece.Std : p.Kind, p.Finish)).ToList();
			return result.Select(a => a.Kind).SequenceEqual(pieces.Select(a => a.Kind)) ? null : result;
		}
	}

	/// <summary>A pair of angle sensors (ACB) set in a punch: its name and the distance between the two disks.</summary>
	public sealed partial class BSensorPair(string name, double spacing)
	{
		public string	Name	=> name;
		public double	Spacing	=> spacing;
		public override string ToString() => name;
	}
}
