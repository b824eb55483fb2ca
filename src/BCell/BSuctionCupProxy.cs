namespace Flux
{
	/// <summary>What is selected to edit the cups of a vacuum gripper: its component and the cup picked.</summary>
	public sealed record BSuctionCupProxy(CellComponent Component, int Index);
}
