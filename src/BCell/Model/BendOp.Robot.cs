namespace Flux
{
	/// <summary>The robot's reach through a bend.</summary>
	public partial class BendOp
	{
		/// <summary>The robot's rail cannot follow the part through this bend: the bend itself, or a regrip made while
		/// it bends, is out of the rail's stroke</summary>
		public bool ErrRobotStroke
			=> (((IBSimStage)this).CRawState & EBCStatus.RobotStroke) != 0
				|| Tech.Cell.Regrips.Any(a => a.Op == this && a.DuringBend && a.ErrRobotStroke);

		/// <summary>The robot's pose at a lie of a step of the bend: its tip on the hold of the stage whose grip it
		/// keeps (turned with GripperSTurn), the held piece posed as the bend has gone (on the die's top, as the scene
		/// shows it); found from the pose the stage before ends in (null without a cell; broken without a piece under the
		/// hold)</summary>
		BRobotPose HeldPose(IBSimStep step, double lie)
		{
			if (Tech.Cell is not { } cell || ((IBSimStage)this).GetGripSource(EBPhase.None) is not { } src) return null;
			var stages = Tech.IStages;
			int i = stages.IndexOf(this);
			var before = (i > 0 && stages[i - 1] is IBSimStage s && s.Steps.Count > 0 ? s.Steps[^1].RobotPose(1) : null) ?? cell.HomePose;
			var plane = BCellUtil.PlaneUnder(Tech, src.GripperHoldXfm, cell.UsingJawGripper) is { } under ? src.GripperPlane ?? under : null;
			if (plane == null) { var broken = before.Broken(); broken.Hold = GripperHoldXfm; broken.Grip = src; return broken; }
			var flat = Tech.Ops[0].GetPoseSheet(0)[plane].Xfm;
			var tip = GripperHoldXfm * flat.GetInverse() * GetPoseSheet(step.BendLie(lie))[plane].XfmToMC * Matrix3.Translation(new Vector3(0, 0, DieHeight));
			var pose = before.WithTipCS(tip.ToCS());
			pose.Hold = GripperHoldXfm;
			pose.Grip = src;
			return pose;
		}
	}
}
