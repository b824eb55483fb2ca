namespace Flux
{
	/// <summary>What a picked angle-control laser of the brake selects: the simulated bend's angle control (its
	/// panel, ACBSettingsGlob), and which laser was picked.</summary>
	public sealed class ACBSelectProxy(BendTech tech, ELCBWhich which = ELCBWhich.Front)
	{
		public BendTech		Tech	=> tech;
		public ELCBWhich	Which	=> which;
	}
}
