namespace Flux
{
	/// <summary>The brake's frame as the bending view uses it: X along the table from its centre (NCXCenter is the NC
	/// X of that centre), Y the depth behind the die centre, Z the height over the beam; the backgauge fingers, a
	/// tandem's gap, the angle lasers.</summary>
	public partial class BendMachine
	{
		/// <summary>The NC X of the table's centre (NC X runs from the table's left end)</summary>
		public double NCXCenter => TableLength / 2;

		/// <summary>A tandem brake: two brakes side by side, TandemGap (mm) between their tables</summary>
		public bool		IsTandem	{ get; set; }
		public double	TandemGap	{ get; set; }

		/// <summary>How the two fingers move: each on its own, Combi (the second follows the first in Y unless moved
		/// apart), LockedCombi (always together), Modular (independent modules with multi-stage retraction), Zero6 (six
		/// axes: each finger's X, Y and Z on its own), Tasc6000 (the Tasc 6000's, a second depth axis Y5)</summary>
		public enum EBGSystem { Independent, Combi, LockedCombi, Modular, Zero6, Tasc6000 }
		public EBGSystem BGSystem	{ get => Settings.BGSystem; set => Settings.BGSystem = value; }

		/// <summary>Both fingers retract alike (one pull back for both)</summary>
		public bool		BGYTogether	=> BGSystem is EBGSystem.Combi or EBGSystem.LockedCombi;
		/// <summary>The second finger's depth stays within BGMaxYDiff of the first's</summary>
		public bool		BGY1NearY2	=> BGSystem == EBGSystem.Combi;
		public DRange	BGMaxYDiff	{ get; set; } = new(-150, 150);
		/// <summary>The brake has other fingers (variants) to choose</summary>
		public bool		HasBGVariants { get; set; }

		/// <summary>The names of the backgauge axes the controller shows</summary>
		public string[]	ABGAxisNames => IsDelem ? ["Z", "X", "R"] : ["X", "Y", "Z"];
		public bool		IsDelem		=> Name?.Contains("Delem", StringComparison.OrdinalIgnoreCase) == true;

		/// <summary>A finger's travel: X along the table (from its centre), Y depth, Z height over the beam; the
		/// surfaces the sheet may touch, bottom up</summary>
		public sealed class BGFinger(Bound3 stroke, string[] surfaces)
		{
			public Bound3	Stroke		=> stroke;
			public string[]	Surfaces	=> surfaces;
		}

		/// <summary>The fingers (BGCount): the left one over the left half and a bit, the right one likewise</summary>
		public BGFinger[] Gauges
			=> Enumerable.Range(0, BGCount).Select(i => new BGFinger(new Bound3(
					BGCount < 2 ? -TableLength / 2 : i == 0 ? -TableLength / 2 : -TableLength / 4,
					BGXMin, 0,
					BGCount < 2 ? TableLength / 2 : i == 0 ? TableLength / 4 : TableLength / 2,
					BGXMax, 300), ["Front", "Step"])).ToArray();

		/// <summary>The clamps on the beam a setup places (0: the tools are clamped along the whole beam)</summary>
		public int		ClampCount	{ get => Settings.ClampCount; set => Settings.ClampCount = value; }

		/// <summary>The angle lasers (ACB)</summary>
		public ACBLaserDef ACBLaser => mACBLaser ??= new ACBLaserDef();
		ACBLaserDef mACBLaser;

		/// <summary>A map of tool names to another catalogue's names, read from the settings file mc:tools/&lt;name&gt;.map
		/// (lines "name = other name"; empty when there is none)</summary>
		public static Dictionary<string, string> GetStdToolmap(string name)
		{
			var map = new Dictionary<string, string>();
			string file = $"mc:tools/{name}.map";
			if (!BA.ExistsRead(file)) return map;
			foreach (var kv in BA.ReadAllLines(file).Select(a => a.Split('#')[0].Split('=', 2)).Where(a => a.Length == 2))
				map[kv[0].Trim()] = kv[1].Trim();
			return map;
		}
	}

	/// <summary>The brake's angle lasers: how many measures per bend, whether the front and back laser always move
	/// together or may stand skewed, and how far from a flange end they must measure.</summary>
	public sealed class ACBLaserDef
	{
		public bool		AlwaysBoth	{ get; set; }
		public bool		AllowSkew	{ get; set; } = true;
		public int		MaxMeasures	{ get; set; } = 2;
		public int		MaxLaserMeasures => MaxMeasures;
		/// <summary>The room of a laser head around its place along the table (X from the place; Y across the table, front
		/// negative; Z over the table top)</summary>
		public Bound3	Bound		{ get; set; } = new(-40, -300, 40, 40, 300, 160);
		/// <summary>The least distance (mm) from a laser's trace to the end of the flange it measures</summary>
		public double	EdgeMargin	{ get; set; } = 20;
	}
}
