namespace Flux
{
	/// <summary>Bends calculated from the TechBilibin tables (a part's bending may still choose its own calculation,
	/// kept in the custom bend database)</summary>
	public sealed class TBSBendCalc() : BendCalc(Sheaf.EBendCalc.TechBilibin);
}
