namespace Flux
{
	/// <summary>A component's heading as seen by its uses.</summary>
	public partial class BCComponent
	{
		/// <summary>The item stands turned by a quarter turn (its X along the cell's Y)</summary>
		public bool IsTurned90 => NHeading is 90 or 270;
	}
}
