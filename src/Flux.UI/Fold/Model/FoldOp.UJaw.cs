namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The fold starts a new core jaw (a centred jaw's core made afresh): its composition is the core of
		/// the folds after it up to the next new core</summary>
		public bool NewCore { get => mNewCore; set { mNewCore = value; JawChanged(); } }
		bool mNewCore;

		/// <summary>How far the centred jaw's core is shifted along the table for this fold (FZ23, mm)</summary>
		public float FZ23Offset { get => mFZ23; set { mFZ23 = value; JawChanged(); } }
		float mFZ23;

		/// <summary>The jaw is split once more at either end</summary>
		public bool NeedsSplitJaw => !UsesENWTool && (LeftGapIdx >= 0 || RightGapIdx >= 0);

		/// <summary>The fold is a hem closed by the jaw's heel</summary>
		public bool IsHeelHem => IsHem && !IsRadiusBend;

		/// <summary>The heel hem is closed with a wider jaw</summary>
		public bool HemWithWiderJaw { get => mHemWider; set { mHemWider = value; JawChanged(); } }
		bool mHemWider;

		/// <summary>Can the hem be closed by the ENW300 tool (a heel hem on a machine that has it)?</summary>
		public bool CanHemWithENW300 => IsHeelHem && Tech.FMachine.ENWTools.Any(a => a.Name.EqualsIC("ENW300"));

		/// <summary>The hem is closed by the ENW300 tool</summary>
		public bool HemWithENW300 { get => mHemENW300 && CanHemWithENW300; set { mHemENW300 = value; JawChanged(); } }
		bool mHemENW300;

		/// <summary>The down fold is pre-bent by the ENW tool (one made for negative bends)</summary>
		public bool UsesENWForPreBend
		{
			get => mENWPreBend && IsDownFold && Tech.ENWTool is { ForNegativeBend: true };
			set { mENWPreBend = value; JawChanged(); }
		}
		bool mENWPreBend;

		/// <summary>The stretch of the table (x, mm) the fold's jaw covers: the ENW jaw's, else the composition's packs,
		/// which meet at the split (x = 0), shifted by FZ23</summary>
		public DRange JawSpan
		{
			get
			{
				if (UsesENWTool) return Tech.ENWSpan;
				JawMinder.GetJawLandRSizes(JawComposition, out int l, out int r);
				return new DRange(-l + FZ23Offset, r + FZ23Offset);
			}
		}

		/// <summary>The jaw is shorter than the bend (more than JawEndGap left bare at an end)</summary>
		public bool ErrSpanTooShort
		{
			get
			{
				DRange bend = XSpanMC, jaw = JawSpan;
				return jaw.Min > bend.Min + FoldTech.JawEndGap + 1e-6 || jaw.Max < bend.Max - FoldTech.JawEndGap - 1e-6;
			}
		}

		/// <summary>The jaw reaches past the bend's ends (by more than JawEndGap) into flanges already folded up</summary>
		public bool ErrJawCrash
		{
			get
			{
				if (!Tech.Ops.Before(this).Any(a => !a.IsSkipped)) return false;
				DRange bend = XSpanMC, jaw = JawSpan;
				return jaw.Min < bend.Min - FoldTech.JawEndGap - 1e-6 || jaw.Max > bend.Max + FoldTech.JawEndGap + 1e-6;
			}
		}

		/// <summary>The ENW jaw does not fit the fold (too short or crashing)</summary>
		public bool ErrENWCrash => UsesENWTool && (ErrJawCrash || ErrSpanTooShort);

		/// <summary>The checks found the blade colliding with the part</summary>
		public bool ErrBladeCrash => (RawState & EFStatus.Collision) != 0;

		/// <summary>Pushes the side in before the ENW tool is put in, so the tool's footprint clears the part</summary>
		public void SetPushInBeforeENWInsert()
		{
			if (Tech.ENWTool is { } t)
				Section.DYPushIn = Math.Max(Section.DYPushIn, t.YFootprint);
			JawChanged();
		}

		/// <summary>Gives the jaw's splits back their widest gaps (no extra splits' gaps)</summary>
		public void ResetAllGaps()
		{
			mLeftGap = mRightGap = null;
			mLeftGap1 = mRightGap1 = float.NaN;
			JawChanged();
		}
	}
}
