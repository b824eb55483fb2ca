namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The jaw composition of the side's core (see JawMinder): the technology's</summary>
		public int[] CoreComposition => Tech.Ops.TakeWhile(a => a != this).Append(this).LastOrDefault(a => a.NewCore)?.mJaw ?? Tech.JawComposition;

		/// <summary>The jaw the fold is made with: its core trimmed or lengthened at the ends (set to its core, it
		/// follows the core's later changes)</summary>
		public int[] JawComposition
		{
			get => mJaw ?? CoreComposition;
			set { mJaw = !NewCore && value != null && value.SequenceEqual(CoreComposition) ? null : value; JawChanged(); }
		}
		int[] mJaw;

		/// <summary>The jaw is made of the ENW tool (a jaw the inventory makes up for the whole side)</summary>
		public bool UsesENWTool
		{
			get => mUsesENW ?? (Tech.ENWToolName != null && Tech.HasENWComposition(Section));
			set { mUsesENW = value; JawChanged(); }
		}
		bool? mUsesENW;

		/// <summary>Can the fold's jaw be split once more at either end (a composed jaw of a fold that is made)?</summary>
		public bool CanHaveExtraSplit => !UsesENWTool && !IsSkipped;

		/// <summary>Is the other fold's jaw made otherwise (composition or splits)?</summary>
		public bool IsJawCompDifferent(FoldOp other)
			=> !JawComposition.SequenceEqual(other.JawComposition) || LeftGapIdx != other.LeftGapIdx || RightGapIdx != other.RightGapIdx
			|| !SameGap(LeftGap1, other.LeftGap1) || !SameGap(RightGap1, other.RightGap1);

		static bool SameGap(float a, float b) => float.IsNaN(a) ? float.IsNaN(b) : Math.Abs(a - b) < 1e-3;

		/// <summary>The adjustment (JawMinder.GetAdjustments) at which the jaw is split once more on its left and right
		/// (-1: not split)</summary>
		public int LeftGapIdx { get => mLeftGapIdx; set { mLeftGapIdx = value; JawChanged(); } }
		int mLeftGapIdx = -1;
		public int RightGapIdx { get => mRightGapIdx; set { mRightGapIdx = value; JawChanged(); } }
		int mRightGapIdx = -1;

		/// <summary>The gaps (mm) at the jaw's splits: the main ones left and right of the core, and those of the extra
		/// splits (NaN: none, no more than the main gap)</summary>
		public float LeftGap { get => mLeftGap ?? MaxLeftGap; set { mLeftGap = Math.Clamp(value, 0, MaxLeftGap); JawChanged(); } }
		float? mLeftGap;
		public float RightGap { get => mRightGap ?? UpperBHSplit; set { mRightGap = Math.Clamp(value, 0, UpperBHSplit); JawChanged(); } }
		float? mRightGap;
		public float LeftGap1 { get => mLeftGap1; set { mLeftGap1 = float.IsNaN(value) ? value : Math.Min(value, LeftGap); JawChanged(); } }
		float mLeftGap1 = float.NaN;
		public float RightGap1 { get => mRightGap1; set { mRightGap1 = float.IsNaN(value) ? value : Math.Min(value, RightGap); JawChanged(); } }
		float mRightGap1 = float.NaN;

		/// <summary>The widest gap left of the core: what the table leaves beside the jaw, up to the blade holder's split</summary>
		public float MaxLeftGap
		{
			get
			{
				JawMinder.GetJawLandRSizes(JawComposition, out int l, out int r);
				return (float) Math.Clamp(Tech.FMachine.TableLength / 2 - l, 0, UpperBHSplit);
			}
		}

		/// <summary>The split of the upper blade holder (mm): the widest gap between the jaw's packs</summary>
		public float UpperBHSplit => Tech.UpperJawSplit;

		void JawChanged()
		{
			ResetSteps();
			Tech.CodeDirty = true;
		}
	}
}
