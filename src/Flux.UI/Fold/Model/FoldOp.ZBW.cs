namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The air gap the blade leaves over the sheet (mm): as set, else the blade's (its tool file's, else
		/// the sheet thickness), no wider than the machine allows</summary>
		public double AirGap
		{
			// When unset: the blade's own gap if above 0, else the sheet thickness, never more
			// than the machine's maximum.
			get => mAirGap ?? Math.Min(Blade.AirGap > 0 ? Blade.AirGap : Flex.Thickness, Tech.FMachine.MaxAirGap);
			// The stored value is clamped to 0..MaxAirGap when set. Each blade change resets the
			// steps and marks the code dirty.
			set { mAirGap = Math.Clamp(value, 0, Tech.FMachine.MaxAirGap); BladeChanged(); }
		}
		double? mAirGap;

		/// <summary>The blade the fold is made with: its ZBW blade, else the machine's blade of its direction</summary>
		public FoldTool Blade => UsesZBWTool ? ZBWBlade : IsDownFold ? Tech.FMachine.UpperBlade : Tech.FMachine.LowerBlade;

		/// <summary>The stretches of the table (x on the machine) the fold's bends cover, left to right</summary>
		public DRange[] XSpans
		{
			get
			{
				// Every bend is placed with the same pose (sheet 0). Ordering by Min lets
				// SplitSpans compare neighbouring stretches.
				var pose = GetPoseSheet(0);
				return Flexes.Select(f =>
				{
					var xfm = pose[f.Flex].XfmToMC;
					double a = (f.Socket.Org * xfm).X, b = ((f.Socket.Org + f.Socket.VecX * f.Flex.Length) * xfm).X;
					return new DRange(Math.Min(a, b), Math.Max(a, b));
				}).OrderBy(a => a.Min).ToArray();
			}
		}

		/// <summary>The second stroke of a fold made in two moves the part in X first ("Move X &amp; Up")</summary>
		public bool TwoStepUsingXFeed { get => mTwoStepX; set { mTwoStepX = value; BladeChanged(); } }
		bool mTwoStepX;

		#region ZBW blades
		/// <summary>The ZBW blades set up for the fold, left mount first (kept when the fold stops using them)</summary>
		public ZBWMount[] ZBWMounts { get => mZBWMounts; internal set { mZBWMounts = value.OrderBy(a => a.Kind).ToArray(); BladeChanged(); } }
		ZBWMount[] mZBWMounts = [];

		/// <summary>Where the left and right mounts' left ends stand on the table (x on the machine; NaN: not used)</summary>
		public float ZBWLeft { get => mZBWLeft; set { mZBWLeft = value; BladeChanged(); } }
		float mZBWLeft = float.NaN;
		public float ZBWRight { get => mZBWRight; set { mZBWRight = value; BladeChanged(); } }
		float mZBWRight = float.NaN;

		/// <summary>The carriers the fold uses: those of its mounts that have a position</summary>
		public EZBWCode ZBWCode
		{
			get
			{
				// A side counts only if it has both a position and a mount of its side.
				bool l = !float.IsNaN(ZBWLeft) && ZBWMounts.Any(a => a.IsLeft), r = !float.IsNaN(ZBWRight) && ZBWMounts.Any(a => !a.IsLeft);
				return l && r ? EZBWCode.Both : l ? EZBWCode.Left : r ? EZBWCode.Right : EZBWCode.None;
			}
		}

		public bool UsesZBWTool => ZBWCode != EZBWCode.None;

		/// <summary>The blade of the ZBW mounts (null if none)</summary>
		public ZBWBlade ZBWBlade => ZBWMounts.FirstOrDefault()?.Tool;

		/// <summary>The carrier side chosen for the ZBW blades: 0 left, 1 right, 2 both</summary>
		public int ZBWBladeSide
		{
			get => mZBWSide;
			// Re-plans the mounts with the blade in use. IndexOf gives -1 when that blade is not
			// in the list, and TryUseZBWBlade then keeps the current blade.
			set { mZBWSide = Math.Clamp(value, 0, 2); if (ZBWMounts.Length != 0) TryUseZBWBlade(Array.IndexOf(Tech.FMachine.ZBWBlades.ToArray(), ZBWBlade)); }
		}
		int mZBWSide;

		/// <summary>Extra room (mm) the blades keep from the part while moving in and out</summary>
		public double ZBWInsertClearance { get => mInsertClear; set { mInsertClear = Math.Max(0, value); BladeChanged(); } }
		double mInsertClear;
		public double ZBWExtractClearance { get => mExtractClear; set { mExtractClear = Math.Max(0, value); BladeChanged(); } }
		double mExtractClear;

		/// <summary>The longest piece of the blade one carrier holds: all its segments in a row</summary>
		static double CarrierReach(ZBWBlade blade) => blade?.Lengths.Sum() ?? 0;

		/// <summary>Is a stretch of the bend longer than one carrier's blade (both carriers must join)?</summary>
		public bool NeedsJoinedBlades => XSpans.Any(s => s.Length > CarrierReach(ZBWBlade ?? Tech.FMachine.ZBWBlades.FirstOrDefault()) + 1e-6);

		/// <summary>Is the bend longer than all the fitted carriers of its direction can hold (or no blade at all)?</summary>
		public bool TooLongForZBW
		{
			get
			{
				var blade = ZBWBlade ?? Tech.FMachine.ZBWBlades.FirstOrDefault();
				var all = new DRange(XSpans);
				return blade == null || all.Length > Tech.ZBWCarriersFor(IsDownFold).Length * CarrierReach(blade) + 1e-6;
			}
		}

		/// <summary>Sets up ZBW blades for the fold: the blade given (-1: the one in use, else the machine's first) on the
		/// carriers of the side chosen, covering the bend's stretches with the inventory's pieces (both carriers split them at their widest gap, or
		/// in the middle); nothing if the fold is too long or no carrier is fitted</summary>
		public void TryUseZBWBlade(int nBlade)
		{
			var blades = Tech.FMachine.ZBWBlades;
			var blade = nBlade >= 0 && nBlade < blades.Count ? blades[nBlade] : ZBWBlade ?? blades.FirstOrDefault();
			var carriers = Tech.ZBWCarriersFor(IsDownFold);
			// This is the same test as TooLongForZBW. On failure the fold keeps its mounts and
			// positions unchanged.
			if (blade == null || carriers.Length == 0 || new DRange(XSpans).Length > carriers.Length * CarrierReach(blade) + 1e-6) return;
			var spans = XSpans;
			var left = carriers.FirstOrDefault(a => a.IsLeft);
			var right = carriers.FirstOrDefault(a => !a.IsLeft);
			// Both carriers are used when both are asked for, or when a single stretch is longer
			// than one carrier holds. Either way this needs two carriers.
			bool both = carriers.Length == 2 && (ZBWBladeSide == 2 || spans.Any(s => s.Length > CarrierReach(blade) + 1e-6));
			// With a single carrier its own side is used, whatever side was chosen.
			bool useLeft = both || carriers.Length == 1 ? carriers[0].IsLeft : ZBWBladeSide == 0;
			var mounts = new List<ZBWMount>();
			// The stock is shared by both mounts, so pieces the left mount takes are not left for
			// the right.
			var stock = ZBWStock(blade);
			float l = float.NaN, r = float.NaN;
			if (both)
			{
				var (a, b) = SplitSpans(spans);
				mounts.Add(MakeMount(blade, left.Index, a, stock, out l));
				mounts.Add(MakeMount(blade, right.Index, b, stock, out r));
			}
			else if (useLeft)
				mounts.Add(MakeMount(blade, left.Index, spans, stock, out l));
			else
				mounts.Add(MakeMount(blade, right.Index, spans, stock, out r));
			// The chosen side is overwritten only when there were two carriers to choose from.
			if (both || carriers.Length == 2) mZBWSide = both ? 2 : useLeft ? 0 : 1;
			// Fields are set directly so BladeChanged runs once, at the end.
			mZBWMounts = [.. mounts];
			mZBWLeft = l;
			mZBWRight = r;
			BladeChanged();
		}

		/// <summary>The stretches split at the widest gap between them (a single stretch in its middle)</summary>
		static (DRange[], DRange[]) SplitSpans(DRange[] spans)
		{
			if (spans.Length == 1)
				return ([new DRange(spans[0].Min, spans[0].Mid)], [new DRange(spans[0].Mid, spans[0].Max)]);
			// This finds the first stretch of the right half. For example, with stretches [0,100],
			// [150,300], [900,1000] the gaps are 50 and 600, so at = 2 and the left half gets the
			// first two.
			int at = Enumerable.Range(1, spans.Length - 1).MaxBy(i => spans[i].Min - spans[i - 1].Max);
			return (spans[..at], spans[at..]);
		}

		/// <summary>A mount covering the stretches, each by the longest run of pieces the inventory still has up to
		/// its length (longest pieces first; the whole stretch if the inventory lists none), and the table position
		/// of its left end</summary>
		ZBWMount MakeMount(ZBWBlade blade, int carrier, DRange[] spans, List<int> stock, out float pos)
		{
			double x0 = spans[0].Min;
			// The mount's left end is the first stretch's Min, so spans must not be empty.
			pos = (float) x0;
			return new ZBWMount(Tech, blade.Name, carrier, spans.Select(s =>
			{
				double len = 0;
				for (int i = 0; i < stock.Count; i++)
					if (len + stock[i] <= s.Length + 1e-6) { len += stock[i]; stock.RemoveAt(i--); }
				// Ranges are relative to the mount's left end. If no piece fits, the stretch's
				// full length is used.
				return new DRange(s.Min - x0, s.Min - x0 + (len > 0 ? len : s.Length));
			}));
		}

		/// <summary>The blade's pieces the inventory holds, one entry a piece, longest first</summary>
		List<int> ZBWStock(ZBWBlade blade)
			=> Tech.FMachine.GetToolInventory(blade.Name, "ZBW").OrderByDescending(a => a.Item1).SelectMany(a => Enumerable.Repeat(a.Item1, a.Item2)).ToList();

		/// <summary>Shows the fold while its ZBW blades move in (after the blades changed)</summary>
		public void BackDuringZBWEngage()
		{
			// Steps are rebuilt first, so the lookups below see the new blades.
			BladeChanged();
			var step = this[EFPhase.StartZBWEngage] ?? this[EFPhase.Closed] ?? Steps.FirstOrDefault();
			if (step != null) Tech.SimFrame = new FSimFrame(step, 0.5);
		}
		#endregion

		void BladeChanged()
		{
			ResetSteps();
			Tech.CodeDirty = true;
		}
	}
}
