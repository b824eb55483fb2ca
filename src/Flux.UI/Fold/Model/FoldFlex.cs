namespace Flux
{
	/// <summary>A bend of the model as a fold makes it: the bend and the shares of its angle at which the fold stops
	/// between strokes (null: one stroke).</summary>
	public partial class FoldFlex(E3Flex flex)
	{
		public E3Flex Flex { get; } = flex;

		/// <summary>The bend's socket (where its leeward side ends)</summary>
		public CoordSystem Socket => Flex.Socket;

		public static implicit operator E3Flex(FoldFlex f) => f?.Flex;

		/// <summary>The shares (0..1) of the angle reached at the end of each stroke but the last</summary>
		public double[] PhaseSplits { get; set; }
	}
}
