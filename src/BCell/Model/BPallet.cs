namespace Flux
{
	/// <summary>A pallet: blanks are picked from it, parts deposited on it up to its stack height.</summary>
	public class BPallet : BCellItem, IBPallet
	{
		public BPallet(string name, double width, double length, double floorHeight, double stackHeight, EFlags flags = 0)
			: base(name, new Vector3(width, length, floorHeight), flags)
		{
			FloorHeight = floorHeight;
			StackHeight = stackHeight;
		}

		public Bound2	Floor		=> new(0, 0, Size.X, Size.Y);
		public double	FloorHeight	{ get; }
		/// <summary>The highest a stack may rise above the floor</summary>
		public double	StackHeight	{ get; }
		/// <summary>Tilt of a basket's back wall from the vertical (°; 0: upright)</summary>
		public double	BackWallTilt { get; init; }
		/// <summary>May blanks be picked from it (a pallet with a stack height)</summary>
		public bool		CouldPickup	=> StackHeight > 0;

		/// <summary>May parts be stacked on it in the pattern? A basket needs walls (a stack height of 300 mm and over)</summary>
		public bool CanUseForDeposit(EBDeposit pattern) => pattern != EBDeposit.Basket || StackHeight >= 300;

		/// <summary>The library's pallet of that name (null: none)</summary>
		public static BPallet Get(string name) => All.FirstOrDefault(a => a.Name == name);

		/// <summary>The pallets of the library: a Euro pallet, an industrial pallet, a table (catalogue numbers 2001, 2002, 2009)</summary>
		public static List<BPallet> All { get; } = [
			new("Euro pallet 1200x800", 1200, 800, 144, 1000) { Imp = 2001 },
			new("Industrial pallet 1200x1000", 1200, 1000, 144, 1000) { Imp = 2002 },
			new("Table 3000x1500", 3000, 1500, 900, 300, EFlags.Immovable) { Imp = 2009 },
		];
	}
}
