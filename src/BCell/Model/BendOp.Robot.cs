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
	}
}
