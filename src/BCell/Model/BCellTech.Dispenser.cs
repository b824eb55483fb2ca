namespace Flux
{
	/// <summary>The dispenser the blanks come from.</summary>
	public partial class BCellTech
	{
		/// <summary>The component of the pickup's shelf when it is a dispenser (null otherwise)</summary>
		public BCComponent Dispenser => Pickup?.Shelf is { Item: BDispenser } c ? c : null;
	}
}
