namespace Flux
{
	/// <summary>What is selected to edit the cell's gripper.</summary>
	public sealed record BGripperProxy(BCellTech Cell);
}
