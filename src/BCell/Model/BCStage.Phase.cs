namespace Flux
{
	/// <summary>A stage's step by phase.</summary>
	public abstract partial class BCStage
	{
		/// <summary>The stage's step playing the phase (null if it plays none)</summary>
		public IBSimStep this[EBPhase phase] => Steps.FirstOrDefault(a => a.Phase == phase);
	}
}
