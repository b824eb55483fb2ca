namespace Flux
{
	/// <summary>How a mount is composed and placed.</summary>
	[Flags]
	public enum EMountFlags
	{
		None = 0, IndexLeft = 1, Resize = 2, EarLeft = 4, EarRight = 8, EarLeftCut = 16, EarRightCut = 32,
		LEar = EarLeft, REar = EarRight, LeftBlade = 64, RightBlade = 128, LeftWindow = 256, RightWindow = 512, SharedTool = 1024,
	}

	/// <summary>A tool mounted on the press brake: the tool, the pieces of it side by side, and where it sits along the
	/// table (MountPt.X is the centre of the mount, in table coordinates from the table's left end).</summary>
	public partial class BendMount
	{
		public BendMount(BTool tool, BendSetup setup, IEnumerable<BTool.Piece> pieces, double centerX)
		{
			Tool	= tool;
			Setup	= setup;
			Pieces	= pieces.ToList();
			MountPt	= new Point3(centerX, 0, 0);
		}

		public BTool		Tool	{ get; }
		public BendSetup	Setup	{ get; set; }
		public bool			IsUpper	=> Tool.IsUpper;

		/// <summary>The pieces, left to right</summary>
		public List<BTool.Piece> Pieces { get; set; }

		/// <summary>Centre of the mount along the table</summary>
		public Point3		MountPt	{ get; set; }

		public double		Length	=> Pieces.Sum(a => a.Length);

		/// <summary>The span the mount covers along the table (left, right)</summary>
		public DRange		XSpan	=> new(MountPt.X - Length / 2, MountPt.X + Length / 2);

		/// <summary>Does the mount cover the span [min, max] along the table?</summary>
		public bool Covers(double min, double max) => XSpan.Min <= min + 1e-6 && XSpan.Max >= max - 1e-6;

		/// <summary>A mount of the tool about length long from the pieces in stock that no other mount of the setup uses
		/// (except like, the mount being recomposed): exactly length if the stock allows, else the shortest
		/// longer one, with fewest pieces. Placed like like (IndexLeft keeps its left end), else at the table's centre (X 0).
		/// Null if the stock cannot make the length.</summary>
		public static BendMount Compose(BTool tool, BendSetup setup, BendMount like, int length, EMountFlags flags = EMountFlags.IndexLeft)
		{
			if (length <= 0) return null;
			var free = new Dictionary<int, int>(tool.Stock);
			if (setup?.Owner?.Settings.InfiniteBInventory == true)		// endless stock: enough of each length
				foreach (var k in free.Keys.Where(k => k > 0).ToList()) free[k] = length / k + 1;
			foreach (var m in setup?.Mounts ?? [])
				if (m != like && m.Tool == tool)
					foreach (var p in m.Pieces)
						if (free.TryGetValue((int)Math.Round(p.Length), out int n) && n > 0) free[(int)Math.Round(p.Length)] = n - 1;
			var pieces = FewestPieces(free, length);
			if (pieces == null) return null;
			double center = like == null ? 0
						  : flags.HasFlag(EMountFlags.IndexLeft) ? like.XSpan.Min + pieces.Sum() / 2.0 : like.MountPt.X;
			return new BendMount(tool, setup, pieces.OrderByDescending(a => a).Select(a => new BTool.Piece(a)), center);
		}

		/// <summary>Bounded change-making: the fewest pieces summing to the smallest total at least length</summary>
		static List<int> FewestPieces(Dictionary<int, int> stock, int length)
		{
			int max = length + stock.Where(a => a.Value > 0).Select(a => a.Key).DefaultIfEmpty(0).Max();
			var best = new List<int>[max + 1];			// the fewest pieces making each total (null: cannot)
			best[0] = [];
			foreach (var (len, n) in stock.Where(a => a.Key > 0 && a.Value > 0))
				for (int k = 0; k < n; k++)				// each piece once: a 0/1 pass per piece in stock
					for (int s = max; s >= len; s--)
						if (best[s - len] != null && (best[s] == null || best[s - len].Count + 1 < best[s].Count))
							best[s] = [.. best[s - len], len];
			for (int s = length; s <= max; s++)
				if (best[s] != null) return best[s];
			return null;
		}

		public override string ToString() => $"{Tool.Name} {string.Join("+", Pieces)} @ {MountPt.X:0.#}";
	}
}
