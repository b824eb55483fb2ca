namespace Flux
{
	/// <summary>A step of a robot cell stage: the robot moves from the pose the step before ended in (From) to its
	/// Target; Duration from the largest axis travel at the waypoint's speed.</summary>
	public sealed class BCStep : IBSimStep
	{
		public BCStep(BCStage stage, EBPhase phase, BRobotPose target, BRobotPose from)
		{
			Stage	= stage;
			Phase	= phase;
			Target	= target;
			From	= from ?? target;
		}

		public BCStage		Stage	{ get; }
		public EBPhase		Phase	{ get; }
		public BRobotPose	Target	{ get; }
		public BRobotPose	From	{ get; }

		/// <summary>Time of the move: the longest axis travel at 250 mm/s on the rail and 60°/s on the joints, slowed by
		/// the waypoint's speed setting; at least 0.2 s (the gripper acting)</summary>
		public double Duration
		{
			get
			{
				double t = Math.Abs(Target.Axes[0] - From.Axes[0]) / 250;
				for (int i = 1; i < 5; i++) t = Math.Max(t, Math.Abs(Target.Axes[i] - From.Axes[i]) / 60);
				int speed = Stage.Waypoints.TryGetValue(Phase, out var w) ? w.Speed : 0;
				return Math.Max(0.2, t * (1 + speed * 0.5));
			}
		}
		public EXferFn XferFn => EXferFn.Ease;
		public string Describe(double lie) => $"{Stage.NavTag} {Phase.XL()}";

		public BRobotPose RobotPose(double lie)
		{
			if (lie >= 1) return Target;
			var into = From.Clone();
			return From.Interpolate(Target, lie, ref into);
		}
	}
}
