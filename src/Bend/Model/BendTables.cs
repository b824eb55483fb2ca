namespace Flux
{
	/// <summary>Where the bend table stands (the table the brake's tools sit on): the part's bending settings choose it.</summary>
	public enum EBTablePosition { Front, Centre, Back }

	/// <summary>The bend table, as the view selects it.</summary>
	public sealed class BendTableProxy(BendTech tech)
	{
		public BendTech Tech => tech;
		public override bool Equals(object obj) => obj is BendTableProxy p && p.Tech == tech;
		public override int GetHashCode() => tech.GetHashCode();
	}

	/// <summary>The sheet-support table, as the view selects it.</summary>
	public sealed class SSTableProxy(BendTech tech)
	{
		public BendTech Tech => tech;
		public override bool Equals(object obj) => obj is SSTableProxy p && p.Tech == tech;
		public override int GetHashCode() => tech.GetHashCode();
	}

	public partial class BendMachine
	{
		/// <summary>The sheet-support table in front of the die: its top's height over the beam (ZStroke), its depth in
		/// front of the die (YStroke: at the table, Min, or on the wagon, Max) if it can move in Y</summary>
		public sealed class SSTableConfig
		{
			public bool		CanMoveinY	{ get; set; }
			public DRange	ZStroke		{ get; set; } = new(0, 400);
			public DRange	YStroke		{ get; set; } = new(-300, -1200);
		}
		public SSTableConfig SSConfig => mSSConfig ??= new SSTableConfig();
		SSTableConfig mSSConfig;
	}

	public partial class BendOp
	{
		/// <summary>Where the sheet-support table stands for this bend (Y its depth, Z its top over the beam); the sheet
		/// lies on it when its top is at the sheet's underside (and not parked at the bottom)</summary>
		public Point3	SSTablePos			{ get; set; } = new(0, -300, 0);
		public bool		IsSheetSupported	{ get; set; }

		/// <summary>The height the table's top must have at depth y to carry the flat sheet: the sheet lies on the die top</summary>
		public double GetSSTableZ(double y) => DieHeight;
	}

	public partial class BendTechSettings
	{
		public EBTablePosition BTablePosition { get => Get<EBTablePosition>(SH.BTablePosition); set => Set(SH.BTablePosition, value); }
	}

	public partial class BendViewSettings
	{
		/// <summary>How the bending aids and the sheet-support table are shown</summary>
		public EShading ShowBendAid { get => Or(SH.ShowBendAid, EShading.Off); set => Set(SH.ShowBendAid, value); }
	}
}
