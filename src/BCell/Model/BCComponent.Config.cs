namespace Flux
{
	public partial class BCComponent
	{
		/// <summary>The name of the gripper configuration loaded on the item (null: its default)</summary>
		public string Config { get; set; }
	}
}
