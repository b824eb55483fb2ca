namespace Flux
{
	/// <summary>How a press brake calculates its bends, as its settings choose (SH.BendCalc): from a bend table, a
	/// K-factor, DIN 6935, or the TechBilibin tables (TBSBendCalc)</summary>
	public class BendCalc
	{
		protected BendCalc(Sheaf.EBendCalc kind) => Kind = kind;

		public Sheaf.EBendCalc Kind { get; }

		/// <summary>The calculation of the kind</summary>
		public static BendCalc Of(Sheaf.EBendCalc kind) => kind == Sheaf.EBendCalc.TechBilibin ? new TBSBendCalc() : new BendCalc(kind);
	}
}
