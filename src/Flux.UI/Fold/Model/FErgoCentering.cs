namespace Flux
{
	/// <summary>Ergonomic loading (LTU 7K): the operator lays the part against a side stop, left or right, and the
	/// rear pliers take its top (back) edge, one plier or both, perhaps gripping again after centring.</summary>
	public class FErgoCentering(FoldTech tech)
	{
		public enum ESide { None, Left, Right }
		public enum EPlier { Left, Right, Both }

		/// <summary>The side stop the part is laid against (None: loaded against the back gauges)</summary>
		public ESide Side { get => mSide; set { mSide = value; Changed(); } }
		ESide mSide;

		/// <summary>Which rear pliers take the part</summary>
		public EPlier Plier { get => mPlier; set { mPlier = value; Changed(); } }
		EPlier mPlier = EPlier.Right;

		/// <summary>The part grips again after centring</summary>
		public bool Regrip { get => mRegrip; set { mRegrip = value; Changed(); } }
		bool mRegrip;

		/// <summary>The x span (machine, part centred on x = 0) of the part's top edge at the back gauging turn</summary>
		public DRange OutlineTopSpan => new FoldGaugeEdge(tech, tech.Centering.BackGaugingTheta, true).Span;

		/// <summary>Where the left and right pliers take the top edge (x; y NaN: at the edge): as set, else inset from
		/// the edge's ends</summary>
		public Point2 GripL
		{
			get => mGripL ?? new Point2(Math.Min(OutlineTopSpan.Min + FoldGaugeEdge.MinInset, GetMinPosX(EPlier.Left)), double.NaN);
			set { mGripL = value; Changed(); }
		}
		public Point2 GripR
		{
			get => mGripR ?? new Point2(Math.Max(OutlineTopSpan.Max - FoldGaugeEdge.MinInset, GetMinPosX(EPlier.Right)), double.NaN);
			set { mGripR = value; Changed(); }
		}
		Point2? mGripL, mGripR;

		/// <summary>The limit of a plier's x: the left plier stays left of the top edge's middle, the right one right
		/// of it (each takes its half of the edge)</summary>
		public double GetMinPosX(EPlier plier) => OutlineTopSpan.Mid;

		/// <summary>After the back gauging turn changed: the side stop is dropped when the part is wider than the machine
		/// allows for side loading, and the pliers go back to their places</summary>
		public void TrySideLoad()
		{
			double width = new FoldGaugeEdge(tech, tech.Centering.BackGaugingTheta, true).Whole.Length;
			if (width > tech.FMachine.Settings.ErgoLimit) mSide = ESide.None;
			mGripL = mGripR = null;
			Changed();
		}

		void Changed()
		{
			tech.Loading?.ResetSteps();
			tech.CodeDirty = true;
		}
	}
}
