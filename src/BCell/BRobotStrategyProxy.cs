namespace Flux
{
	/// <summary>What is selected to edit how the robot holds the part through the bends.</summary>
	public sealed record BRobotStrategyProxy(BCellTech Cell);
}
