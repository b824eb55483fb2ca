namespace Flux
{
	/// <summary>A gripper of a panel bender: its kind, the surfaces it holds with and where its front lies (mm from
	/// the blade line).</summary>
	public class FGripper(EFGripper kind)
	{
		public EFGripper Kind { get; } = kind;

		/// <summary>The grip surfaces the gripper has: a magnet or vacuum gripper has its own and a rubber pad; the others rubber</summary>
		public FZCode.EGrip[] AllGripTypes => Kind switch
		{
			EFGripper.Magnet => [FZCode.EGrip.Magnet, FZCode.EGrip.Rubber],
			EFGripper.Vacuum => [FZCode.EGrip.Vacuum, FZCode.EGrip.Rubber],
			_ => [FZCode.EGrip.Rubber],
		};

		/// <summary>The grip the gripper takes unless told otherwise (its own surface)</summary>
		public FZCode.EGrip SuggestedGripType => AllGripTypes[0];

		/// <summary>Can the gripper hold a side so? (the rotor's grips need no gripper surface)</summary>
		public bool Supports(FZCode.EGrip g) => g > FZCode.EGrip.Vacuum || AllGripTypes.Contains(g);

		/// <summary>Distance of the gripper's front from the blade line when fully in (mm)</summary>
		public double FrontY => Kind switch { EFGripper.Narrow => 600, EFGripper.Wide => 1200, _ => 900 };

		/// <summary>Half the width of the gripper's pad (mm)</summary>
		public double HalfWidth => Kind switch { EFGripper.Narrow => 100, EFGripper.Wide => 400, _ => 250 };
	}
}
