namespace Flux
{
	/// <summary>A ZBW blade: the bending blade that folds a flange up or down.</summary>
	public class ZBWBlade : FoldTool
	{
		ZBWBlade(string name, IniFile ini) : base(name, ini) { }

		public override int GetID(FoldMachine mc) => Array.FindIndex(mc.MCConfig.FZBWBlades, a => a.EqualsIC(Name)) + 1;

		/// <summary>The blade of that name (null if there is no such tool file); read once</summary>
		public static ZBWBlade Get(string name)
		{
			lock (sCache)
			{
				if (!sCache.TryGetValue(name, out var t))
					sCache[name] = t = ReadData(name) is { } ini ? new ZBWBlade(name, ini) : null;
				return t;
			}
		}

		/// <summary>Forgets the blades read (after tool files were added)</summary>
		public static void FlushCache() { lock (sCache) sCache.Clear(); }

		static readonly Dictionary<string, ZBWBlade> sCache = new(StringComparer.OrdinalIgnoreCase);
	}
}
