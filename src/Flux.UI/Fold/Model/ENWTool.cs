namespace Flux
{
	/// <summary>An ENW tool: the upper tool of the blade holder that folds down (and up when ForNegativeBend).</summary>
	public class ENWTool : FoldTool
	{
		ENWTool(string name, IniFile ini) : base(name, ini)
		{
			YFootprint = D(ini, "YFootprint");
			HeelHeight = D(ini, "HeelHeight");
			ForNegativeBend = ini.GetN("ForNegativeBend") != 0;
		}

		/// <summary>How far the tool reaches across the bend line (mm)</summary>
		public double YFootprint { get; }

		/// <summary>Height of the heel that hems (0: no heel)</summary>
		public double HeelHeight { get; }

		public bool ForNegativeBend { get; }

		public override int GetID(FoldMachine mc) => Array.FindIndex(mc.MCConfig.FENWTools, a => a.EqualsIC(Name)) + 1;

		/// <summary>The tool of that name (null if there is no such tool file); read once</summary>
		public static ENWTool Get(string name)
		{
			lock (sCache)
			{
				if (!sCache.TryGetValue(name, out var t))
					sCache[name] = t = ReadData(name) is { } ini ? new ENWTool(name, ini) : null;
				return t;
			}
		}

		/// <summary>Forgets the tools read (after tool files were added)</summary>
		public static void FlushCache() { lock (sCache) sCache.Clear(); }

		static readonly Dictionary<string, ENWTool> sCache = new(StringComparer.OrdinalIgnoreCase);
	}
}
