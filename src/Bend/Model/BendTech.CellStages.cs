namespace Flux
{
	/// <summary>The robot cell's stages in the simulation.</summary>
	public partial class BendTech
	{
		/// <summary>The last bend (null: none)</summary>
		public BendOp LastOp => Ops.LastOrDefault();

		/// <summary>Goes to the first step of the stage; false if the stage is not here or has no steps</summary>
		public bool SimulateTo(IBSimStage stage) => stage?.Steps.FirstOrDefault() is { } s && SimulateTo(stage, s.Phase);

		/// <summary>The stages changed (added or removed): they are gathered anew and the simulation rebuilt</summary>
		public void ResetStages()
		{
			mStages = null;
			foreach (var s in Stages.OfType<BCStage>()) s.Dirty();	// each starts from the stage before it, holds by the regrip before it
			PFire(EProp.SimRebuild);
		}
	}
}
