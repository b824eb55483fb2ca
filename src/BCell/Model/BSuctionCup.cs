namespace Flux
{
	/// <summary>A vacuum cup type: its diameter, the force it holds (N at 0.6 bar vacuum) and its height.</summary>
	public class BSuctionCup : BCellItem
	{
		public BSuctionCup(string name, double diameter, double holdForce, double height = 60)
			: base(name, new(diameter, diameter, height)) { Diameter = diameter; HoldForce = holdForce; }

		public double Diameter	{ get; }
		public double HoldForce	{ get; }
		public double Height	=> Size.Z;
		public override bool IsFloorItem => false;

		/// <summary>The cup type of a name (any case); the first type when none has it</summary>
		public static BSuctionCup SafeGet(string name) => All.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)) ?? All[0];

		/// <summary>The cups by family (SAXM flat, SAB bellows, SAF flat for oily sheet) and diameter</summary>
		public static List<BSuctionCup> All { get; } = [new("SAXM40", 40, 60), new("SAXM60", 60, 140), new("SAXM80", 80, 250), new("SAXM100", 100, 400),
			new("SAB60", 60, 120), new("SAB80", 80, 220), new("SAF60", 60, 150), new("SAF100", 100, 420)];
	}
}
