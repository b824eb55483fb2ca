namespace Flux
{
	/// <summary>The gripper's hold during a bend.</summary>
	public partial class BendOp
	{
		/// <summary>The bend's step playing the phase (null if it plays none)</summary>
		public IBSimStep this[EBPhase phase] => ((IBSimStage)this).Steps.FirstOrDefault(a => a.Phase == phase);

		/// <summary>The regrip made during this bend, the part clamped in the brake (null: none)</summary>
		public BCRegrip EmbedRegrip => Tech.Robotic ? Tech.Cell?.Regrips.FirstOrDefault(a => a.Op == this && a.DuringBend) : null;

		/// <summary>The stage whose hold the gripper keeps in this bend: the last pickup or regrip before it</summary>
		public IBSimStage GripSource => ((IBSimStage)this).GetGripSource(EBPhase.None) as IBSimStage;
	}
}
