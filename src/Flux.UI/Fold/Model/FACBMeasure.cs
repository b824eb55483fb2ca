namespace Flux
{
	/// <summary>Whether the angle-control (ACB) sensors can measure a fold: the sensor of the blade that makes it
	/// (upper for down folds, lower for up folds), else the other one from the far side of the sheet, on a flange
	/// at least as high as the settings ask.</summary>
	public class FACBMeasure
	{
		public enum EProblem { Measure, Fallback, NoSensor, FlangeTooShort }

		public FACBMeasure(FoldOp op)
		{
			var c = op.Tech.Settings.ZBWConfig;
			bool own = op.IsDownFold ? c.ACBUInstalled : c.ACBLInstalled, other = op.IsDownFold ? c.ACBLInstalled : c.ACBUInstalled;
			Problem = !own && !other ? EProblem.NoSensor
					: op.FlangeHeight < op.Tech.Settings.ACBMinFlange - 1e-6 ? EProblem.FlangeTooShort
					: own ? EProblem.Measure : EProblem.Fallback;
		}

		public EProblem Problem { get; }
	}
}
