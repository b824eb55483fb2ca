namespace Flux
{
	/// <summary>What is selected to edit where the blank lies on the cell's light box.</summary>
	public sealed record BCPartOnLBProxy(BCellTech Cell);
}
