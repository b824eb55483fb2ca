namespace Flux
{
	/// <summary>Something that can stand in a robot cell (a pallet, a dispenser, a storage, furniture, a light box, a
	/// separator stack, a gripper...): its name, size (mm: X, Y on the floor, Z high), the point the user places it
	/// by, and whether it may be moved. Placed in a cell as a BCComponent.</summary>
	public abstract class BCellItem
	{
		[Flags]
		public enum EFlags { None = 0, Immovable = 1, UserImported = 2, RotateBy180 = 4, Loadmaster = 8, Published = 16 }

		protected BCellItem(string name, Vector3 size, EFlags flags = 0)
		{
			Name	= name;
			Size	= size;
			Flags	= flags;
		}

		public string	Name		{ get; set; }
		public Vector3	Size		{ get; set; }
		public EFlags	Flags		{ get; set; }
		/// <summary>Offset of the point the user places the item by from its corner</summary>
		public Vector3	UIRefPoint	{ get; set; }
		public bool		IsImmovable		=> Flags.HasFlag(EFlags.Immovable);
		public bool		IsUserImported	=> Flags.HasFlag(EFlags.UserImported);
		/// <summary>The item may only be turned by half turns</summary>
		public bool		RotateBy180		=> Flags.HasFlag(EFlags.RotateBy180);
		/// <summary>A loading unit that stands beside the cell (not on its floor)</summary>
		public bool		IsLoadmaster	=> Flags.HasFlag(EFlags.Loadmaster);
		/// <summary>It stands on the floor of the cell (not on the robot or another item)</summary>
		public virtual bool IsFloorItem => true;

		/// <summary>The items the user may add to the cell: the floor items of every library, pallets first; a jaw
		/// gripper cell takes dispensers, a cup gripper cell pallets</summary>
		public static IEnumerable<BCellItem> GetPlaceable(BCellTech cell)
		{
			IEnumerable<BCellItem> items = [.. BPallet.All, .. BDispenser.All, .. BStorage.All, .. BFurniture.All, .. BLightBox.All, .. BSeparator.All];
			return items.Where(a => a.IsFloorItem && !a.IsLoadmaster && (a is not BDispenser || cell.UsingJawGripper));
		}

		/// <summary>The settings a component of the item starts with (its Args; none for most items)</summary>
		public virtual double[] DefaultArgs => [];

		/// <summary>The item's catalogue number (0: none)</summary>
		public int Imp { get; init; }

		/// <summary>Every item of the libraries: floor items, pallets first, then the suction cups</summary>
		public static IEnumerable<BCellItem> AllItems
			=> [.. BPallet.All, .. BDispenser.All, .. BStorage.All, .. BFurniture.All, .. BLightBox.All, .. BSeparator.All, .. BPalletConveyor.All, .. BSuctionCup.All];

		/// <summary>The library item of that catalogue number</summary>
		public static BCellItem GetImp(int imp)
			=> AllItems.FirstOrDefault(a => a.Imp == imp) ?? throw new KeyNotFoundException($"No cell item numbered {imp}");

		public override string ToString() => Name;
	}
}
