namespace Flux
{
	public partial class BCellTech
	{
		/// <summary>Sets up the pickup from a dispenser</summary>
		public BDispenserExpert DispenserExpert => mDispenserExpert ??= new(this);
		BDispenserExpert mDispenserExpert;
	}
}
