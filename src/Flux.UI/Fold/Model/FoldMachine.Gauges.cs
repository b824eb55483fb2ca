namespace Flux
{
	public partial class FoldMachine
	{
		/// <summary>The machine gauges the part at loading against front gauges (the LTU 7K)</summary>
		public bool HasFrontGauge => Kind == EKind.LTU_7K;

		/// <summary>How far back a back gauge may reach (mm), and so how far apart the two may be in y</summary>
		public double BGMaxOffsetY => Kind == EKind.LTU_7K ? 400 : 300;
	}

	public partial class FoldMachine7K
	{
		/// <summary>The front gauges</summary>
		public FrontGaugeInfo FrontG => new(new Vector2(20, 20));

		/// <summary>The front gauges of the machine: how far they stand off a notched corner (x along, y across the edge)</summary>
		public record FrontGaugeInfo(Vector2 Margin);
	}
}
