namespace Flux
{
	/// <summary>A jaw gripper: two jaws closing on the blank's edge; it takes blanks from a dispenser.</summary>
	public partial class BJawGrip : BGripper
	{
		public BJawGrip(string name, Vector3 size, double maxOpening, double force) : base(name, size)
		{
			MaxOpening = maxOpening;
			Force = force;
		}

		/// <summary>The widest the jaws open (mm), the force they clamp with (N)</summary>
		public double MaxOpening	{ get; }
		public double Force			{ get; }
		/// <summary>The jaw's neck is fixed (it cannot turn to the edge)</summary>
		public bool IsNeckFixed		{ get; set; }

		/// <summary>Clamped by friction 0.3 on both jaws, safety factor 2</summary>
		public override double GetPayload(BCupGripConfig config = null) => Force * 0.3 * 2 / 9.81 / 2;
	}
}
