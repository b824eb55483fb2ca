namespace Flux
{
	/// <summary>A dispenser presenting one blank at a time to a jaw gripper at its Id'th station.</summary>
	public class BDispenser : BCellItem
	{
		public BDispenser(string name, int id, Vector3 size) : base(name, size, EFlags.RotateBy180) => Id = id;

		public int Id { get; }

		/// <summary>Args of a dispenser: [0] its shuttle's slide (mm), [1..4] the angles of its 4 suction arms (°),
		/// [5..8] their extensions (mm)</summary>
		public override double[] DefaultArgs => [0, 0, 0, 0, 0, 120, 120, 120, 120];

		public static List<BDispenser> All { get; } = [new("Blank dispenser", 1, new(1500, 800, 1000))];
	}
}
