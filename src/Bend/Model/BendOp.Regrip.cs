namespace Flux
{
	public partial class BendOp
	{
		/// <summary>The robot regrips the part while the brake holds it clamped in this bend (no regrip station)</summary>
		public bool RegripDuringBend { get; set; }
	}
}
