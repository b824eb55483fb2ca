namespace Flux
{
	/// <summary>A dispenser presenting one blank at a time to a jaw gripper at its Id'th station.</summary>
	public class BDispenser : BCellItem
	{
		public BDispenser(string name, int id, Vector3 size) : base(name, size, EFlags.RotateBy180) => Id = id;

		public int Id { get; }

		public static List<BDispenser> All { get; } = [new("Blank dispenser", 1, new(1500, 800, 1000))];
	}
}
