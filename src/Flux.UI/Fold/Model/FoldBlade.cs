namespace Flux
{
	/// <summary>The upper or lower blade of a panel bender (the tool setup names them; the sizes come from the tool
	/// file, none if the file is missing).</summary>
	public class FoldBlade : FoldTool
	{
		FoldBlade(string name, IniFile ini) : base(name, ini) { }

		/// <summary>1 for the machine's upper blade, 2 for its lower blade, else 0</summary>
		public override int GetID(FoldMachine mc)
			=> Name.EqualsIC(mc.MCConfig.FUpperBlade) ? 1 : Name.EqualsIC(mc.MCConfig.FLowerBlade) ? 2 : 0;

		/// <summary>The blade of that name; read once</summary>
		public static FoldBlade Get(string name)
		{
			lock (sCache)
			{
				if (!sCache.TryGetValue(name, out var t))
					sCache[name] = t = new FoldBlade(name, ReadData(name) ?? new IniFile(new StringReader(""), "Data"));
				return t;
			}
		}

		/// <summary>Forgets the blades read (after tool files were added)</summary>
		public static void FlushCache() { lock (sCache) sCache.Clear(); }

		static readonly Dictionary<string, FoldBlade> sCache = new(StringComparer.OrdinalIgnoreCase);
	}
}
