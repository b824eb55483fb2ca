namespace Flux
{
	/// <summary>The robot cell of a press brake (BendTech.Cell): its components on the floor (pallets, dispenser,
	/// storage, light box...), the robot and its gripper, and the stages the robot plays around the bends: the
	/// pickup of the blank, the regrips (the part laid on the regrip station and gripped again), the deposits on the
	/// stack (DPlan). Made afresh from the machine's saved layout (SaveConfig/LoadConfig).</summary>
	public partial class BCellTech
	{
		public BCellTech(BendTech tech)
		{
			Tech = tech;
			Arm = BRobotArm.Default;
			LoadConfig();
		}

		public BendTech		Tech		{ get; }
		public BRobotArm	Arm			{ get; set; }
		public List<BCComponent> Components { get; } = [];
		/// <summary>Where the cell's datum lies from the brake's (the floor below the die centre)</summary>
		public Vector3		CellOrigin	{ get; set; } = new(0, 0, -900);

		/// <summary>The robot's rest pose: at the rail's middle, facing the brake, the tool pointing down</summary>
		public BRobotPose	HomePose	=> new(Arm, 0, 90, 45, -135, 0);

		/// <summary>The axis limits X (mm), A..D (degrees)</summary>
		public DRange[]		AxisLimits	{ get => Arm.Limits; set => Arm = Arm.WithLimits(value); }
		/// <summary>How far the regrip station's left and right jaws travel along the brake (mm)</summary>
		public DRange[]		RegripLimits { get; set; } = [new(-1500, 0), new(0, 1500)];

		/// <summary>The robot's program must be written anew</summary>
		public void			CodeDirty()	{ Tech.CodeDirty = true; Tech.PFire(EProp.CodeDirty); }
		public void			Redraw()	=> Tech.PFire(EProp.Shape);

		#region Waypoint editing
		/// <summary>The waypoint editor is open (waits are timed for it)</summary>
		public bool			EditingWaypoint	{ get; set; }
		/// <summary>The user was told that moving a waypoint locks the stage's poses</summary>
		public bool			WaypointWarned	{ get; set; }
		/// <summary>The deposit shown (-1: the last)</summary>
		public int			DepositSimIndex	{ get; set; } = -1;
		#endregion

		/// <summary>The stages of the bending with the cell's: the pickup first, the regrips before the bends they
		/// come before, the deposit last</summary>
		public List<IBSimStage> Arrange(IEnumerable<IBSimStage> ops)
		{
			var list = new List<IBSimStage>();
			if (Pickup != null) list.Add(Pickup);
			foreach (var op in ops)
			{
				list.AddRange(Regrips.Where(a => a.Op == op && !a.AtPostBend));
				list.Add(op);
				list.AddRange(Regrips.Where(a => a.Op == op && a.AtPostBend));
			}
			list.AddRange(Deposits);
			return list;
		}
	}
}
