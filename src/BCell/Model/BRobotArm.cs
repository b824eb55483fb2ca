namespace Flux
{
	/// <summary>The robot of a bend cell: a sled on a rail along the brake (axis X, mm) carrying an arm that turns about
	/// the vertical (A), with a shoulder (B) and an elbow (C) pitching in the arm's vertical plane and a wrist rolling
	/// about the forearm (D); angles in degrees. The rail runs at RailY in front of the brake, the shoulder RailZ above
	/// the floor datum; the gripper's tip lies ToolLength beyond the wrist along the forearm.</summary>
	public sealed record BRobotArm(double UpperArm, double Forearm, double RailY, double RailZ, double ToolLength, DRange[] Limits)
	{
		/// <summary>A cell robot with 5 m of rail 1.1 m before the die, a 1.5 m upper arm and a 1.2 m forearm: its gripper
		/// reaches down onto the sheet in the die as onto the pallets behind the rail</summary>
		public static BRobotArm Default => new(1500, 1200, -1100, 800, 250,
			[new(-2500, 2500), new(-180, 180), new(-100, 100), new(-160, 160), new(-360, 360)]);

		public BRobotArm WithLimits(DRange[] limits) => this with { Limits = limits };
	}
}
