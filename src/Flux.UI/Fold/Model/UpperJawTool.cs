namespace Flux
{
	/// <summary>The upper jaw (blade holder) a panel bender is set up with, read from its tool file: whether its set of
	/// segments is the reduced one, whether the jaw is centred on the table (its core may be shifted, FZ23), whether
	/// the ENW tool is free of the table's pin, and whether the blade holder has the wider split.</summary>
	public class UpperJawTool : FoldTool
	{
		UpperJawTool(string name, IniFile ini) : base(name, ini)
		{
			IsReducedSet = ini.GetN("ReducedSet") != 0;
			Centered = ini.GetN("Centered") != 0;
			ENWUnpinned = ini.GetN("ENWUnpinned") != 0;
			ExtraBHGap = ini.GetN("ExtraBHGap") != 0;
		}

		/// <summary>The jaw's set of segments is the reduced one (its longest jaw is shorter)</summary>
		public bool IsReducedSet { get; }

		/// <summary>The jaw's core is centred on the table and may be shifted along it</summary>
		public bool Centered { get; }

		/// <summary>The ENW tool is not pinned at the table's middle (it may be placed anywhere along the table)</summary>
		public bool ENWUnpinned { get; }

		/// <summary>The blade holder opens 160 mm wider at its split</summary>
		public bool ExtraBHGap { get; }

		/// <summary>The longest jaw the set makes up (mm)</summary>
		public int MaxLength => IsReducedSet ? 2803 : 3123;

		public override int GetID(FoldMachine mc) => Name.EqualsIC(mc.MCConfig.FUpperJaw) ? 1 : 0;

		/// <summary>The jaw of that name (a plain jaw when its tool file is missing); read once</summary>
		public static UpperJawTool Get(string name)
		{
			lock (sCache)
			{
				if (!sCache.TryGetValue(name, out var t))
					sCache[name] = t = new UpperJawTool(name, ReadData(name) ?? new IniFile(new StringReader(""), "Data"));
				return t;
			}
		}

		static readonly Dictionary<string, UpperJawTool> sCache = new(StringComparer.OrdinalIgnoreCase);
	}
}
