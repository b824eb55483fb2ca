namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The ENW tool the jaw is made of: as chosen, else the first in use on the machine (null if it uses none);
		/// choosing another makes up the same spans from its inventory</summary>
		public string ENWToolName
		{
			get => mENWToolName ?? FMachine.MCConfig.FENWTools.FirstOrDefault();
			set
			{
				mENWToolName = value;
				if (mENWComp == null) ENWChanged();
				else if (ENWSingleSpan) SetENWSize(ENWLength, ENWOffset);
				else SetENWSizes(mENWComp.Where(a => a < 0).Sum(a => -a), mENWComp.Where(a => a > 0).Sum(), ENWLeftGap, ENWRightGap);
			}
		}
		string mENWToolName;

		/// <summary>The segments of the ENW jaw from left to right (mm): those of the left span negative, of the right
		/// span positive; a single span is all positive. As set, else made up for ENWLength in one span.</summary>
		public int[] ENWComposition => mENWComp ?? ComposeENW(ENWLength, null);
		int[] mENWComp;

		/// <summary>The ENW jaw is one span (else a left and a right span with gaps from the table's middle)</summary>
		public bool ENWSingleSpan => mENWComp == null || !mENWComp.Any(a => a < 0);

		/// <summary>Where the middle of a single-span ENW jaw is along the table (mm from the middle)</summary>
		public double ENWOffset => mENWOffset;
		double mENWOffset;

		/// <summary>The gaps between the table's middle and the left and right spans of the ENW jaw (mm)</summary>
		public double ENWLeftGap => ENWSingleSpan ? 0 : mENWLeftGap;
		public double ENWRightGap => ENWSingleSpan ? 0 : mENWRightGap;
		double mENWLeftGap, mENWRightGap;

		/// <summary>Makes the ENW jaw one span of about len mm (what the inventory makes up), its middle at offset</summary>
		public void SetENWSize(double len, double offset)
		{
			mENWComp = ComposeENW(len, null);
			mENWOffset = offset;
			ENWChanged();
		}

		/// <summary>Makes the ENW jaw two spans of about lenL and lenR mm (what the inventory makes up, the left span
		/// first), gapL and gapR from the table's middle</summary>
		public void SetENWSizes(double lenL, double lenR, double gapL, double gapR)
		{
			var used = new Dictionary<int, int>();
			var left = ComposeENW(lenL, used);
			var right = ComposeENW(lenR, used);
			mENWComp = [.. left.Reverse().Select(a => -a), .. right];
			(mENWLeftGap, mENWRightGap) = (gapL, gapR);
			ENWChanged();
		}

		/// <summary>The stretch of the table (x, mm) the ENW jaw covers</summary>
		public DRange ENWSpan
		{
			get
			{
				var comp = ENWComposition;
				if (ENWSingleSpan)
				{
					double len = comp.Sum();
					return new DRange(ENWOffset - len / 2, ENWOffset + len / 2);
				}
				return new DRange(-ENWLeftGap - comp.Where(a => a < 0).Sum(a => -a), ENWRightGap + comp.Where(a => a > 0).Sum());
			}
		}

		/// <summary>The segments of the ENW tool's inventory, longest first, making up to at most len mm; pieces already
		/// used (length, count) are not taken again</summary>
		int[] ComposeENW(double len, Dictionary<int, int> used)
		{
			var pieces = new List<int>();
			if (ENWToolName is not { } name) return [];
			double sum = 0;
			foreach (var (l, n) in FMachine.GetToolInventory(name, "ENW").OrderByDescending(a => a.Item1))
			{
				int taken = used != null && used.TryGetValue(l, out int u) ? u : 0;
				for (int i = taken; i < n && sum + l <= len + 1e-6; i++, taken++)
				{
					pieces.Add(l);
					sum += l;
				}
				if (used != null) used[l] = taken;
			}
			return [.. pieces];
		}

		void ENWChanged()
		{
			Ops.ForEach(a => a.ResetSteps());
			CodeDirty = true;
		}

		/// <summary>The blade holder of the machine opens 160 mm wider at its split</summary>
		public bool HasExtraBHGap => FMachine.UpperJaw.ExtraBHGap;

		/// <summary>How far the side being folded is shifted along the table (mm)</summary>
		public double TableShift => (SimStage as FoldOp)?.Section.CenterX ?? 0;

		/// <summary>The split of the upper blade holder (mm): the widest gap between the jaw's packs</summary>
		public float UpperJawSplit
		{
			get => mUpperJawSplit ?? 210;
			set { mUpperJawSplit = value; ENWChanged(); }
		}
		float? mUpperJawSplit;
	}
}
