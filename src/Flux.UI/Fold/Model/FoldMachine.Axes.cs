namespace Flux
{
	public partial class FoldMachine
	{
		/// <summary>The kinds of panel bender: with a rotor (HFlex), with a C-type rotor (7K), or turned by hand (300T)</summary>
		public enum EKind { HFlex, LTU_7K, LTU_300T }

		public EKind Kind => this is FoldMachine7K ? EKind.LTU_7K : HasRotor ? EKind.HFlex : EKind.LTU_300T;

		/// <summary>The blade's stroke across the bend line (X73; mm from the bend line): behind it by the blade's
		/// clearance, in front of it by the highest flange</summary>
		public DRange BladeXStroke => new(-BladeGapZ, Settings.FoldMaxHeight);

		/// <summary>How high the blade's tip rises over the table (R73; mm): the highest flange</summary>
		public double BladeYMax => Settings.FoldMaxHeight;

		/// <summary>The clearance the blade keeps under the table when it folds down (mm)</summary>
		public double BladeGapZ => 20;
	}
}
