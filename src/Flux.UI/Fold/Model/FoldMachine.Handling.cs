namespace Flux
{
	public partial class FoldMachine
	{
		/// <summary>The grippers the machine has (MCConfig.FGrippers)</summary>
		public List<FGripper> Grippers => [.. MCConfig.FGrippers.Select(a => new FGripper(a))];

		/// <summary>Does the machine turn the part with a C-type rotor (a 7K machine)?</summary>
		public bool HasCTypeRotor => this is FoldMachine7K;

		/// <summary>Radius of the upper jaw's nose (mm)</summary>
		public double JawRadius => 4;
	}

	/// <summary>A panel bender with a C-type rotor (7K): the rotor's reach in Y limits where the part can be turned.</summary>
	public partial class FoldMachine7K : FoldMachine
	{
		/// <summary>The rotor's Y stroke (mm from the blade line): from the table's back to the blade line</summary>
		public DRange RotorY => new(-TableLength, 0);
	}
}
