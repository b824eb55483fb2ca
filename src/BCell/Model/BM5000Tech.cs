namespace Flux
{
	/// <summary>The cell of the BM5000 robot (a sled on a rail with a 4-axis arm, BRobotArm): the bend cells the
	/// waypoint editor works on.</summary>
	public class BM5000Tech : BCellTech
	{
		public BM5000Tech(BendTech tech) : base(tech) { }

		/// <summary>The farthest towards the brake (Y) the wrist comes: the rail's line plus the arm stretched out</summary>
		public double WristMaxY => Arm.RailY + Arm.UpperArm + Arm.Forearm;
	}
}
