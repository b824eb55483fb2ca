namespace Flux
{
	public partial class BendMachine
	{
		/// <summary>The machine has an I axis (it moves the die holders across the table: double-V and DV holder shifts)</summary>
		public bool HasIAxis { get; set; }

		/// <summary>Can the tool be used on the machine? A double-V holder needs the I axis to shift its slots</summary>
		public bool CanUse(BTool tool) => !tool.IsDVHolder || HasIAxis;
	}
}
