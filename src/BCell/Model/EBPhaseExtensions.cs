namespace Flux
{
	/// <summary>What the robot does in the phases of a stage.</summary>
	public static class EBPhaseExtensions
	{
		/// <summary>Drops the phase (for an assignment made only for its effect)</summary>
		public static void Ignore(this EBPhase p) => _ = p;

		/// <summary>A step the user added (a custom waypoint)</summary>
		public static bool IsCustom(this EBPhase p) => p >= EBPhase.Custom1 && p <= EBPhase.CustomN;

		/// <summary>May the robot's pose at the end of the phase be set by hand? Not while the part is clamped in the
		/// brake or the gripper closes or opens on it (the pose is then fixed by the part).</summary>
		public static bool CanWaypoint(this EBPhase p) => p switch {
			EBPhase.Bend or EBPhase.Pickup or EBPhase.PkpClosing or EBPhase.Regrip or EBPhase.ClosedC or EBPhase.Opened
				or EBPhase.None or EBPhase.Unknown or EBPhase.End => false,
			_ => true };

		/// <summary>Does the part lie on the regrip station, let go by the gripper, at the end of the phase (of a
		/// regrip stage)?</summary>
		public static bool PartOnRegripStn(this EBPhase p, IBSimStage stage)
			=> stage is BCRegrip && p is EBPhase.Indent_begun or EBPhase.Opened or EBPhase.Flip or EBPhase.Rotate3;

		/// <summary>Does the regrip station hold the part at the end of the phase (of a regrip stage)?</summary>
		public static bool HoldingRegripPart(this EBPhase p, IBSimStage stage)
			=> stage is BCRegrip && p is EBPhase.Regrip or EBPhase.Regrip_Assembly_IN or EBPhase.Flip or EBPhase.Rotate3 or EBPhase.ClosedC or EBPhase.Opened or EBPhase.RgpRating;
	}
}
