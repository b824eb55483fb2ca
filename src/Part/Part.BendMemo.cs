namespace Flux
{
	/// <summary>The bending kept aside.</summary>
	public partial class Part
	{
		/// <summary>A copy of the bending kept to go back to after a retool (null: none; dropped when the cell's
		/// gripper changes, as the copy no longer fits the cell)</summary>
		public BendTech BendTechMemo { get; set; }
	}
}
