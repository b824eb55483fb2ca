namespace Flux
{
	public partial class BCellTech
	{
		/// <summary>The gripper and its holds were set by hand (by the gripper-design service): the automatic tooling
		/// (BCellComputer.AutoTool) keeps both</summary>
		public bool GripperLocked { get; set; }
	}
}
