namespace Flux
{
	/// <summary>The settings of a part's bending (over its press brake's), and at the top of the tree the program's
	/// bending defaults (FX.Settings.Bend): how bends are calculated, the brake's settings, where the outputs go and
	/// what the bending view shows.</summary>
	public partial class BendTechSettings(ISheafSite site) : Sheaf(site)
	{
		/// <summary>How bends are calculated (the brake page shows it)</summary>
		[Skip]
		public EBendCalc BendCalc { get => Get<EBendCalc>(SH.BendCalc); set => Set(SH.BendCalc, value); }

		/// <summary>What the bend gap (deduction, radius shown) follows for parts drawn flat (2D) and from a model (3D)</summary>
		public Sheaf.EGAPStrategy BendGAP2D { get => Get<Sheaf.EGAPStrategy>(SH.BendGAP2D); set => Set(SH.BendGAP2D, value); }
		public Sheaf.EGAPStrategy BendGAP3D { get => Get<Sheaf.EGAPStrategy>(SH.BendGAP3D); set => Set(SH.BendGAP3D, value); }

		/// <summary>The tool inventory is taken as endless (no check of the pieces in stock)</summary>
		public bool InfiniteBInventory { get => GetB(SH.InfiniteBInventory); set => Set(SH.InfiniteBInventory, value); }

		/// <summary>The least bend length measured with two (three) angle sensors (the brake's)</summary>
		public float ACB2SensorLength => Brake.ACB2SensorLength;
		public float ACB3SensorLength => Brake.ACB3SensorLength;

		/// <summary>The press brake (".Brake")</summary>
		public BendCAMSettings Brake => new(Site);
		public BendOutputSettings Outputs => new(Site);
		public BendViewSettings View => new(Site);

		/// <summary>Brings the values into agreement before they are edited: the angle-control warning tolerance is
		/// not above the error tolerance, the flange measured with two sensors not longer than with three</summary>
		public void Normalize()
		{
			var b = Brake;
			if (b.ACBWarnTolerance > b.ACBErrorTolerance)
				(b.ACBWarnTolerance, b.ACBErrorTolerance) = (b.ACBErrorTolerance, b.ACBWarnTolerance);
			if (b.ACB2SensorLength > b.ACB3SensorLength)
				(b.ACB2SensorLength, b.ACB3SensorLength) = (b.ACB3SensorLength, b.ACB2SensorLength);
		}

		/// <summary>Where the brake's settings are wanted, a part's bending settings give their brake page</summary>
		public static implicit operator BendCAMSettings(BendTechSettings s) => s.Brake;
	}

	/// <summary>Destinations of the bend program and report (relative folders start at the part's folder; {0} is the
	/// machine id, {1} the part name) and the report template.</summary>
	public class BendOutputSettings(ISheafSite site) : Sheaf(site)
	{
		public string BendCodeDestination	{ get => GetS(SH.BendCodeDestination) ?? "."; set => Set(SH.BendCodeDestination, value); }
		public string BendRepDestination	{ get => GetS(SH.BendRepDestination) ?? "."; set => Set(SH.BendRepDestination, value); }
		public string BendRepTemplate		{ get => GetS(SH.BendRepTemplate) ?? "setup"; set => Set(SH.BendRepTemplate, value); }
	}

	/// <summary>What the bending view shows.</summary>
	public partial class BendViewSettings(ISheafSite site) : Sheaf(site)
	{
		public EShading	ShowBACBLaser	{ get => Or(SH.ShowBACBLaser, EShading.Realistic); set => Set(SH.ShowBACBLaser, value); }
		public EShading	ShowBRobot		{ get => Or(SH.ShowBRobot, EShading.Realistic); set => Set(SH.ShowBRobot, value); }

		T Or<T>(SH key, T def) => GetSource(key) == null ? def : Get<T>(key);
	}
}
