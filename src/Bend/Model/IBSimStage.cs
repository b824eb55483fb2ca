namespace Flux
{
	/// <summary>A stage of the bending simulation (a bend, or a stage of the robot cell); partial so the cell adds its own.</summary>
	public partial interface IBSimStage : ISimStage
	{
		/// <summary>The stage's checks (errors and warnings)</summary>
		EBStatus State { get; }
	}

	/// <summary>A step of a bending stage: the phase it plays.</summary>
	public partial interface IBSimStep : ISimStep
	{
		EBPhase Phase { get; }

		/// <summary>The angle (radians) the stage's bend has turned to at lie (0 for a step that bends nothing)</summary>
		double TurnAngle(double lie) => 0;
	}
}
