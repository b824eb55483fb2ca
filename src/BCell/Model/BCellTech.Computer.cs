namespace Flux
{
	/// <summary>The gripper choice for the part.</summary>
	public partial class BCellTech
	{
		/// <summary>Chooses the gripper and places the holds</summary>
		public BCellComputer	Computer		=> mComputer ??= new(this);
		BCellComputer mComputer;
		/// <summary>Only jaw grippers are chosen for the part</summary>
		public bool				ForceJawGrip	{ get; set; }
		/// <summary>Only vacuum (cup) grippers are chosen for the part</summary>
		public bool				ForceVacuumGrip	{ get; set; }
	}
}
