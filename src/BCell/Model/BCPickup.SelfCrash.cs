namespace Flux
{
	public partial class BCPickup
	{
		/// <summary>The gripper hits the robot's own upper arm at a pose of the pickup: the gripper (a cylinder from the
		/// wrist to the tip, as wide as its footprint's half diagonal) reaches a point of the upper arm</summary>
		public bool ErrGripperSelfCrash => Cell.Gripper is { } g && Steps.Select(a => a.RobotPose(1)).Any(p => p != null && GripperHitsArm(p, g));

		static bool GripperHitsArm(BRobotPose pose, BGripper g)
		{
			var arm = pose.Arm;
			double a = pose.Axes[1] * Math.PI / 180, b = pose.Axes[2] * Math.PI / 180;
			var shoulder = new Point3(pose.Axes[0], arm.RailY, arm.RailZ);
			var up = new Vector3(Math.Cos(b) * Math.Cos(a), Math.Cos(b) * Math.Sin(a), Math.Sin(b));
			var tip = pose.TipPt;
			var z = pose.WristVec;
			double radius = Math.Sqrt(g.Size.X * g.Size.X + g.Size.Y * g.Size.Y) / 2;
			for (int i = 0; i <= 20; i++)
			{
				var p = shoulder + up * (arm.UpperArm * i / 20);
				var d = p - tip;
				double t = d.X * z.X + d.Y * z.Y + d.Z * z.Z;
				if (t > 0 || t < -arm.ToolLength) continue;
				var r = d - z * t;
				if (Math.Sqrt(r.X * r.X + r.Y * r.Y + r.Z * r.Z) < radius) return true;
			}
			return false;
		}
	}
}
