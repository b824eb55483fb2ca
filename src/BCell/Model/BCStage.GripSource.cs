namespace Flux
{
	public abstract partial class BCStage
	{
		/// <summary>What the gripper holds the part by at a phase of the stage (see IBSimStage.GetGripSource)</summary>
		public IGripSource GetGripSource(EBPhase phase) => IBSimStage.GripSourceAt(this, phase);
	}
}
