namespace Flux
{
	/// <summary>The robot's gripper (an item on the robot's flange, not on the floor): its footprint on the part in
	/// its tip frame, the weight it holds.</summary>
	public abstract class BGripper : BCellItem
	{
		protected BGripper(string name, Vector3 size) : base(name, size) { }

		public override bool IsFloorItem => false;
		/// <summary>The footprint of the gripper on the part (tip frame, X and Y)</summary>
		public Bound2 FPBound => new(-Size.X / 2, -Size.Y / 2, Size.X / 2, Size.Y / 2);
		public Vector2 FPSize => new(Size.X, Size.Y);

		/// <summary>The gripper's own weight (kg)</summary>
		public double Weight { get; set; }

		/// <summary>The most the gripper holds (kg)</summary>
		public abstract double GetPayload(BCupGripConfig config = null);
		/// <summary>The most the gripper holds (kg) with the cell's safety factor (GetPayload's is 2)</summary>
		public double GetPayload(BendCellSettings settings, BCupGripConfig config = null)
			=> GetPayload(config) * 2 / (settings?.PayloadSafety ?? 2);

		/// <summary>Checks a hold: the gripper must rest on the part and hold its weight</summary>
		public virtual EBCStatus CheckHold(IGripSource src, BendTech tech)
		{
			EBCStatus s = 0;
			double kg = BCellUtil.PartWeight(tech);
			if (kg > GetPayload(src.GripConfig as BCupGripConfig)) s |= EBCStatus.Payload;
			return s;
		}
	}
}
