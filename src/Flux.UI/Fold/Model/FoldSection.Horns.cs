namespace Flux
{
	public partial class FoldSection
	{
		/// <summary>What the side remembers of its jaw</summary>
		[Flags]
		public enum EFlags
		{
			None = 0,
			/// <summary>The horn was used before the ENW tool took over the jaw (restored when the core jaw comes back)</summary>
			RetractingLeftHorn = 1,
			RetractingRightHorn = 2,
		}

		public EFlags Flags { get; set; }

		/// <summary>The jaw's horns are used (not retracted) while the side is folded</summary>
		public bool UseLeftHorn { get => mUseLeftHorn; set { mUseLeftHorn = value; JawSetChanged(); } }
		bool mUseLeftHorn;
		public bool UseRightHorn { get => mUseRightHorn; set { mUseRightHorn = value; JawSetChanged(); } }
		bool mUseRightHorn;

		/// <summary>How far the jaw is lifted to come out of the side after its folds (mm; NaN: as the tooling finds)</summary>
		public float JawZExtraction { get => mJawZExtraction; set { mJawZExtraction = value; JawSetChanged(); } }
		float mJawZExtraction = float.NaN;

		void JawSetChanged()
		{
			Ops.ForEach(a => a.ResetSteps());
			FTech.CodeDirty = true;
		}
	}
}
