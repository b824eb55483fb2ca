namespace Flux
{
	public partial class FoldFlex
	{
		/// <summary>The bend's shape (its angle, radius and allowance)</summary>
		public FlexSpine Spine => Flex.Spine;

		/// <summary>The strokes the bend is made in (one more than its stops)</summary>
		public int PhaseCount => (PhaseSplits?.Length ?? 0) + 1;
	}
}
