namespace Flux
{
	public partial class FPartCentering
	{
		/// <summary>The part's turn when it is gauged at loading against the front gauges (the first side's turn unless set)</summary>
		public double GaugingTheta { get => mGaugingTheta ?? Theta; set => mGaugingTheta = value; }
		double? mGaugingTheta;

		/// <summary>The part's turn when it is pushed against the back gauges at loading (the first side's turn unless set)</summary>
		public double BackGaugingTheta { get => mBackTheta ?? Theta; set => mBackTheta = value; }
		double? mBackTheta;

		/// <summary>The front gauges touch the part's corners (its front edge is notched or too short): they stand off by
		/// the machine's margin</summary>
		public bool Notch { get; private set; }

		/// <summary>Takes in the front gauges just placed: the gauging turn and whether they touch corners</summary>
		public void FGComputed()
		{
			var fg = mTech.Loading.FrontGauge;
			mGaugingTheta = fg.Theta;
			Notch = fg.Kind == FoldGaugePos.EKind.Corner;
			mTech.CodeDirty = true;
		}
	}
}
