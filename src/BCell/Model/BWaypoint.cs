namespace Flux
{
	/// <summary>A robot pose the user set at a step of a stage: either it replaces the pose of the step's own phase
	/// (Phase == Anchor), or it is a step of its own (a Custom phase) played after its Anchor's step, the Delta-th of
	/// those after it. It keeps the axes, how the robot moves to it, its speed (0 fastest...5), its tolerance zone and
	/// the regrip station's jaws (RegripL/R, mm along the brake) while it is held.</summary>
	public sealed class BWaypoint
	{
		/// <summary>A waypoint of the step's phase at the step's current end pose</summary>
		public BWaypoint(IBSimStage stage, IBSimStep step)
		{
			Phase = Anchor = step.Phase;
			if (step.RobotPose(1) is { } pose) CopyAxesFrom(pose);
			if (stage.Waypoints.TryGetValue(step.Phase, out var old))
			{	Kinematic = old.Kinematic; Speed = old.Speed; Tolerance = old.Tolerance; RegripL = old.RegripL; RegripR = old.RegripR; }
		}

		public BWaypoint(EBPhase anchor, BRobotPose pose)
		{
			Phase = Anchor = anchor;
			CopyAxesFrom(pose);
		}

		public EBPhase		Phase		{ get; set; }
		/// <summary>The base step this waypoint follows (its own phase unless Custom)</summary>
		public EBPhase		Anchor		{ get; set; }
		/// <summary>1-based place among the custom waypoints after the anchor (0 for the anchor's own)</summary>
		public int			Delta		{ get; set; }
		public EKinematic	Kinematic	{ get; set; } = EKinematic.Joint;
		public int			Speed		{ get; set; } = 2;
		/// <summary>The zone (mm) within which the robot may pass the waypoint (0: exact)</summary>
		public int			Tolerance	{ get; set; } = 23;
		public float		RegripL		{ get; set; }
		public float		RegripR		{ get; set; }
		public BRobotPose	Pose		{ get; private set; }
		public IReadOnlyList<double> Axes => Pose?.Axes ?? [];
		/// <summary>The wrist frame of the waypoint</summary>
		public CoordSystem	WCS			=> Pose?.WristCS ?? CoordSystem.World;
		/// <summary>The name shown for the step: the anchor's, with its place after it</summary>
		public string		DisplayPhase => Phase == Anchor ? Phase.XL() : $"{Anchor.XL()} +{Delta}";

		public void CopyAxesFrom(BRobotPose pose) => Pose = pose.Clone();

		/// <summary>The pose to reach, moved as this waypoint says</summary>
		public BRobotPose ToPose() { var p = Pose.Clone(); p.Kinematic = Kinematic; return p; }
	}
}
