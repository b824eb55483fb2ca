namespace Flux
{
	/// <summary>What is selected to edit the robot's waypoints (the waypoint editor of the current stage).</summary>
	public sealed record BRobotRailProxy;
}
