namespace Flux
{
	/// <summary>The folding settings of a panel bender or of a part's fold technology (which inherits from its machine):
	/// the machine's reach and speeds, its blade holder, the KB40 loader and where programs go.</summary>
	public partial class FoldCAMSettings : Sheaf
	{
		public FoldCAMSettings(ISheafSite site) : base(site) { }

		/// <summary>The longest bend the machine makes (mm)</summary>
		[Length, Range(500, 8000, 10)]
		public float FoldTableLength { get => Positive(GetF(SH.FoldTableLength), 2500); set => Set(SH.FoldTableLength, value); }

		/// <summary>The highest flange the blade clears (mm)</summary>
		[Length, Range(20, 500, 1)]
		public float FoldMaxHeight { get => Positive(GetF(SH.FoldMaxHeight), 203); set => Set(SH.FoldMaxHeight, value); }

		/// <summary>Does the machine turn the part itself (a rotor), or must the operator turn it?</summary>
		public bool FoldHasRotor { get => GetB(SH.FoldHasRotor); set => Set(SH.FoldHasRotor, value); }

		/// <summary>Blade speed (degrees per second)</summary>
		[Range(5, 360, 1)]
		public float FoldBladeSpeed { get => Positive(GetF(SH.FoldBladeSpeed), 90); set => Set(SH.FoldBladeSpeed, value); }

		/// <summary>Time to turn the part by 90° (s)</summary>
		[Time, Range(0.5, 60, 0.1)]
		public float FoldRotateTime { get => Positive(GetF(SH.FoldRotateTime), 3); set => Set(SH.FoldRotateTime, value); }

		public FZBWConfig ZBWConfig { get => Get<FZBWConfig>(SH.ZBWConfig) ?? new FZBWConfig(); set => Set(SH.ZBWConfig, value); }

		public bool UsingKB40 { get => GetB(SH.UsingKB40); set => Set(SH.UsingKB40, value); }
		/// <summary>The KB44 loader (a KB40 that also turns stacks over)</summary>
		public bool UsingKB44 { get => GetB(SH.UsingKB44); set => Set(SH.UsingKB44, value); }
		public bool KB40ModularCentralHead { get => GetB(SH.KB40ModularCentralHead); set => Set(SH.KB40ModularCentralHead, value); }
		public bool TBCPusher { get => GetB(SH.TBCPusher); set => Set(SH.TBCPusher, value); }

		/// <summary>The longest side an operator loads by hand (mm)</summary>
		[Length, Range(100, 8000, 10)]
		public float ErgoLimit { get => Positive(GetF(SH.ErgoLimit), 1500); set => Set(SH.ErgoLimit, value); }

		public FoldOutputs Outputs => new(this);

		static float Positive(float v, float def) => v > 0 ? v : def;
	}
}
