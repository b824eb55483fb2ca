namespace Flux
{
	/// <summary>A storage tower: pallets of blanks in drawers, one drawer pulled out as the pickup floor.</summary>
	public class BStorage : BCellItem, IBPallet
	{
		public BStorage(string name, Vector3 size, double floorHeight, EFlags flags = 0) : base(name, size, flags) => FloorHeight = floorHeight;

		public Bound2	Floor		=> new(0, 0, Size.X, Size.Y);
		public double	FloorHeight	{ get; }
		/// <summary>The FAB container type of the drawers (null: none)</summary>
		public string	FABContainer { get; set; }

		/// <summary>Where the container types are listed</summary>
		public static string FABContainerIni => Path.Combine(AppContext.BaseDirectory, "Cell", "FABContainers.ini");

		/// <summary>Removes a user-imported storage from the library</summary>
		public void DeleteFromLib() { if (IsUserImported) All.Remove(this); }

		public static List<BStorage> All { get; } = [new("Storage tower", new(3200, 1600, 3000), 700, EFlags.Immovable)];
	}
}
