namespace Flux
{
	public partial class FoldMachine
	{
		/// <summary>The blade that folds down and the one that folds up (as the tool setup names them)</summary>
		public FoldBlade UpperBlade => FoldBlade.Get(MCConfig.FUpperBlade);
		public FoldBlade LowerBlade => FoldBlade.Get(MCConfig.FLowerBlade);

		/// <summary>The widest air gap the blade may leave over the sheet (mm)</summary>
		public double MaxAirGap => Settings.FoldMaxAirGap;

		/// <summary>The fold angle (radians, as FoldOp.Angle; set in degrees) above which a fold may be made in two strokes of the blade</summary>
		public double TwoBladeFoldAngle => Settings.FoldTwoStrokeAngle.D2R();
	}
}
