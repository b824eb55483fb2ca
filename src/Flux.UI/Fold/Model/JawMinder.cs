namespace Flux
{
	/// <summary>The rules of the upper jaw's composition: a list of segment lengths (mm) from left to right, those left
	/// of the jaw's split negative, those right of it positive; a horn is a 199 mm end segment (-199 left, 199 right).
	/// A fold may trim its side's core composition at either end or add segments to it (its adjustments).</summary>
	public static class JawMinder
	{
		/// <summary>The segments a jaw set holds besides the horns, longest first (mm)</summary>
		public static readonly int[] Pieces = [200, 100, 50, 25, 20, 10, 5];

		/// <summary>The horn's length (mm)</summary>
		public const int Horn = 199;

		/// <summary>The lengths of the jaw left and right of its split</summary>
		public static void GetJawLandRSizes(IEnumerable<int> comp, out int left, out int right)
		{
			left = comp.Where(a => a < 0).Sum(a => -a);
			right = comp.Where(a => a > 0).Sum();
		}

		/// <summary>A composition of about len (rounded down to 5 mm) from the set's pieces, longest first, its halves
		/// either side of the split, with the horns asked at its ends</summary>
		public static int[] Compose(double len, bool leftHorn, bool rightHorn)
		{
			int rest = (int) (len / 5) * 5 - (leftHorn ? Horn : 0) - (rightHorn ? Horn : 0);
			var pieces = new List<int>();
			foreach (int p in Pieces)
				while (rest >= p) { pieces.Add(p); rest -= p; }
			int half = pieces.Count / 2;
			var left = pieces.Take(half).Select(a => -a).ToList();
			if (leftHorn) left.Insert(0, -Horn);
			var right = pieces.Skip(half).Reverse().ToList();
			if (rightHorn) right.Add(Horn);
			return [.. left, .. right];
		}

		/// <summary>The adjustments a fold may make to its core at each end, as lengths added (negative: taken off),
		/// ascending, 0 for the core: trimming end pieces (one piece stays), or adding the set's pieces longest first
		/// while the jaw stays within the table; and the adjustments the fold's composition uses now (the core's if
		/// it matches none)</summary>
		public static void GetAdjustments(FoldOp op, ref List<int> lAdjusts, ref List<int> rAdjusts, ref int lAdjust, ref int rAdjust)
		{
			var core = op.CoreComposition;
			int room = Math.Max(0, (int) op.Tech.FMachine.TableLength - core.Sum(Math.Abs));
			lAdjusts = Adjusts(core.Select(Math.Abs).ToList(), room);
			rAdjusts = Adjusts(core.Reverse().Select(Math.Abs).ToList(), room);
			int l0 = lAdjusts.IndexOf(0), r0 = rAdjusts.IndexOf(0);
			(lAdjust, rAdjust) = (l0, r0);
			for (int i = 0; i < lAdjusts.Count; i++)
				for (int j = 0; j < rAdjusts.Count; j++)
					if (Adjust(core, lAdjusts, i, rAdjusts, j).SequenceEqual(op.JawComposition))
					{ (lAdjust, rAdjust) = (i, j); return; }
		}

		/// <summary>The core trimmed or lengthened at its ends to the adjustments li and ri (as the split panel does); one
		/// piece of the core always stays</summary>
		public static int[] Adjust(int[] core, List<int> lAdjusts, int li, List<int> rAdjusts, int ri)
		{
			var comp = core.ToList();
			int l0 = lAdjusts.IndexOf(0), r0 = rAdjusts.IndexOf(0);
			for (int i = li; i < l0 && comp.Count > 1; i++) comp.RemoveAt(0);
			for (int i = l0; i < li; i++) comp.Insert(0, -(lAdjusts[i + 1] - lAdjusts[i]));
			for (int i = ri; i < r0 && comp.Count > 1; i++) comp.RemoveAt(comp.Count - 1);
			for (int i = r0; i < ri; i++) comp.Add(rAdjusts[i + 1] - rAdjusts[i]);
			return [.. comp];
		}

		static List<int> Adjusts(List<int> fromEnd, int room)
		{
			var list = new List<int> { 0 };
			int sum = 0;
			for (int i = 0; i < fromEnd.Count - 1; i++) list.Insert(0, sum -= fromEnd[i]);
			sum = 0;
			foreach (int p in Pieces)
				if (sum + p <= room) list.Add(sum += p);
			return list;
		}
	}
}
