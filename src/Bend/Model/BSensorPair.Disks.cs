namespace Flux
{
	/// <summary>The two disks of a sensor pair, the bends it can measure and the flange it needs.</summary>
	public sealed partial class BSensorPair
	{
		/// <summary>A sensor disk: it rolls on one flange, touching it Spacing / 2 from the punch's tip line.</summary>
		public sealed record Disk(string Name, double Diameter);

		/// <summary>What a pair can measure in a material: the included angles (°) and sheet thicknesses (mm)</summary>
		public readonly record struct Range(DRange Angle, DRange Thickness);

		/// <summary>Diameter of the disks (mm)</summary>
		public const double DiskDiameter = 20;

		/// <summary>The front and back disks</summary>
		public Disk[] Disks => mDisks ??= [new(name + " front", DiskDiameter), new(name + " back", DiskDiameter)];
		Disk[] mDisks;

		/// <summary>The bends measurable in the material: included angles from the one whose flanges meet the disks at
		/// the punch's 30° flanks up to 178°; thicknesses from 0.5 mm up to Spacing / 20 for a mild steel (Rm 400),
		/// less in proportion for stronger ones</summary>
		public Range GetRange(Material matl)
		{
			var (rm, _, _) = BendTech.Strength(matl?.Name);
			double tMax = spacing / 20 * Math.Min(1, 400 / rm);
			return new Range(new DRange(30, 178), new DRange(0.5, Math.Max(0.5, tMax)));
		}

		/// <summary>The shortest flange (mm) the disks measure at an included angle (°): the flange rises at half the
		/// angle from the vertical, the disk touches it Spacing / 2 out from the bend line, and must sit on it whole</summary>
		public double GetFlange(double includedDeg)
		{
			double half = Math.Clamp(includedDeg, 1, 180) * Math.PI / 360;
			return spacing / 2 / Math.Sin(half) + DiskDiameter / 2;
		}
	}
}
