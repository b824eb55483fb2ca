namespace Flux
{
	/// <summary>A vacuum cup type: its diameter, the force it holds (N at 0.6 bar vacuum) and its height.</summary>
	public class BSuctionCup : BCellItem
	{
		public BSuctionCup(string name, double diameter, double holdForce, double height = 60)
			: base(name, new(diameter, diameter, height)) { Diameter = diameter; HoldForce = holdForce; }

		public double Diameter	{ get; }
		public double HoldForce	{ get; }
		public override bool IsFloorItem => false;

		public static List<BSuctionCup> All { get; } = [new("Cup 40", 40, 60), new("Cup 60", 60, 140), new("Cup 80", 80, 250), new("Cup 100", 100, 400)];
	}
}
