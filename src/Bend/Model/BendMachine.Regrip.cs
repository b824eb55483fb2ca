namespace Flux
{
	/// <summary>The robot cell's regrip station as the machine has it.</summary>
	public partial class BendMachine
	{
		/// <summary>The station's right jaw stands fixed (only the left one is set per part)</summary>
		public bool IsRegripRLocked { get; set; }
	}
}
