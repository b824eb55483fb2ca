namespace Flux
{
	public partial class FoldCAMSettings
	{
		/// <summary>The widest air gap the blade may leave over the sheet (mm)</summary>
		[Length, Range(0.2, 20, 0.1)]
		public float FoldMaxAirGap { get => Positive(GetF(SH.FoldMaxAirGap), 5); set => Set(SH.FoldMaxAirGap, value); }

		/// <summary>The fold angle above which a fold may be made in two strokes of the blade (degrees)</summary>
		[Range(0, 180, 1)]
		public float FoldTwoStrokeAngle { get => Positive(GetF(SH.FoldTwoStrokeAngle), 90); set => Set(SH.FoldTwoStrokeAngle, value); }

		/// <summary>The longest bump along the arc of a bumped radius (mm)</summary>
		[Length, Range(0.5, 20, 0.1)]
		public float FoldBumpStep { get => Positive(GetF(SH.FoldBumpStep), 2); set => Set(SH.FoldBumpStep, value); }

		/// <summary>The share of the blade's rated force it presses with at low pressure</summary>
		[Range(0.05, 1, 0.05)]
		public float FoldLowPressure { get => Positive(GetF(SH.FoldLowPressure), 0.5f); set => Set(SH.FoldLowPressure, value); }

		/// <summary>The lowest flange the ACB sensors measure (mm)</summary>
		[Length, Range(1, 200, 1)]
		public float ACBMinFlange { get => Positive(GetF(SH.ACBMinFlange), 15); set => Set(SH.ACBMinFlange, value); }

		/// <summary>The closest the two ZBW carriers folding up (and those folding down) come to each other (mm)</summary>
		[Length, Range(0, 2000, 1)]
		public float ZBWMinGapUp { get => Positive(GetF(SH.ZBWMinGapUp), 100); set => Set(SH.ZBWMinGapUp, value); }
		[Length, Range(0, 2000, 1)]
		public float ZBWMinGapDown { get => Positive(GetF(SH.ZBWMinGapDown), 100); set => Set(SH.ZBWMinGapDown, value); }
	}
}
