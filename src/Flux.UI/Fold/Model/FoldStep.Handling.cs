namespace Flux.Internal
{
	public partial class FoldStep
	{
		/// <summary>How high the gripper lifts off the part to let it go (mm)</summary>
		public const double GripperLift = 50;

		/// <summary>The part's hub on the machine at the lie of this step</summary>
		public virtual CoordSystem HubPosition(double lie)
		{
			var op = Op ?? Stage.Tech.Ops.FirstOrDefault();
			return op == null ? CoordSystem.World : op.HubAt(FoldLie(lie)) * PartShiftEx(lie);
		}

		/// <summary>Where the gripper is at the lie of this step: down on the part, lifted while it descends and while
		/// the part is released for a turn or the unloading</summary>
		public Point3 GripperPosEx(double lie)
		{
			var op = Op ?? Stage.Tech.Ops.FirstOrDefault();
			if (op == null) return Point3.Zero;
			var p = op.GripperPos * PartShiftEx(lie);
			double z = Phase switch
			{
				EFPhase.GripperDescend => GripperLift * (1 - lie),
				EFPhase.Release when Stage is FRotateStage or FUnloadStage => GripperLift * lie,
				EFPhase.Rotate or EFPhase.UnloadRotate or EFPhase.UnloadHorizontal or EFPhase.UnloadComplete => GripperLift,
				_ => 0,
			};
			return p.WithZ(p.Z + z);
		}

		/// <summary>Where the rotor is (on the hub) at the lie of this step</summary>
		public Point3 Rotor(double lie) => HubPosition(lie).Org;
	}
}
