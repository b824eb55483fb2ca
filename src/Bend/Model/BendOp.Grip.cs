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

		/// <summary>The pieces posed at the start of the bend (the earlier bends made)</summary>
		public FPoseSheet ZeroPoseSheet => GetPoseSheet(0);

		/// <summary>The gripper's frame in the gripped plane's handle frame (from the hold on the flat; the hold itself if
		/// no plane is gripped)</summary>
		public Matrix3 GripperXfmAtInsert
			=> GripperHoldXfm * BCellUtil.HandleToFlat(Tech, GripperPlane).GetInverse();

		/// <summary>Turns the part round for the bend, its gauge and the punches with it (unless the flip is locked)</summary>
		public void DoFlipWithPunch()
		{
			if (FlipLocked) return;
			IsFlipped = !IsFlipped;
			DoPositionGauges();
			foreach (var m in PunchMounts.Where(a => a.CanFlip)) m.DoFlip();
		}
	}
}
