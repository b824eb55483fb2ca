namespace Flux
{
	public partial class BendTooler
	{
		/// <summary>Redoes the cell after its gripper changed: the gripper chosen again (unless locked, see
		/// BCellTech.GripperLocked) with its holds, and the simulation rebuilt</summary>
		public static void Process(BendTech tech) => Process(tech, EDoFlags.Cell | EDoFlags.Sim);
	}
}
