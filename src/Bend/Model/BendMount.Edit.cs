namespace Flux
{
	/// <summary>Mounts copied to another setup, turned round, or composed to a length in mm.</summary>
	public partial class BendMount
	{
		/// <summary>The tool is mounted turned round (its back faces the operator)</summary>
		public bool IsFlipped { get; set; }

		/// <summary>The same tool and pieces in setup, moved dx along the table (not locked to anything)</summary>
		public BendMount Clone(BendSetup setup, double dx)
			=> new(Tool, setup, Pieces, MountPt.X + dx) { MountPt = new Point3(MountPt.X + dx, MountPt.Y, MountPt.Z), IsFlipped = IsFlipped, SensorPair = SensorPair };

		/// <summary>Compose for a length in mm that need not be whole (rounded up)</summary>
		public static BendMount Compose(BTool tool, BendSetup setup, BendMount like, double length, EMountFlags flags = EMountFlags.IndexLeft)
			=> Compose(tool, setup, like, (int)Math.Ceiling(length - 1e-6), flags);
	}
}
