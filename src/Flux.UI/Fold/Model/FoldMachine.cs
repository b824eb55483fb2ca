using System.Globalization;

namespace Flux
{
	/// <summary>A panel bender (index type "Fold"): its settings (mc:&lt;id&gt;/settings.curl), the tools it is set up
	/// with (MCConfig) and its tool inventory, the segment lengths of each tool and how many of each it has
	/// (mc:&lt;id&gt;/ftools.inv, one tool a line: "name = length:quantity, ...").</summary>
	public partial class FoldMachine : Machine
	{
		/// <summary>The machine new fold technologies use: the one last chosen, else the first installed</summary>
		public static FoldMachine Default
		{
			get => sDefault ??= MCIndex.Installed.Where(a => a.Type == "Fold").Select(a => Get(a.Id, silent: true)).OfType<FoldMachine>().FirstOrDefault();
			set => sDefault = value;
		}
		static FoldMachine sDefault;

		public FoldCAMSettings Settings => new(this);
		public override Sheaf FullSettings => Settings;

		/// <summary>The tools the machine is set up with</summary>
		public FoldMCSettings MCConfig => new(this);

		/// <summary>May NC programs be written for the machine? Not in a trial or viewer licence</summary>
		public bool IsNCAllowed => !Permit.Trial && !Permit.Viewer;

		/// <summary>Does the machine turn the part itself?</summary>
		public bool HasRotor => Settings.FoldHasRotor;

		/// <summary>The longest bend the machine makes (mm)</summary>
		public double TableLength => Settings.FoldTableLength;

		/// <summary>The time (s) of each timed unit of work: a step of each phase, a degree of the blade, a quarter
		/// turn of the part by the rotor or by hand</summary>
		public Dictionary<string, double> TimingDict
		{
			get
			{
				var s = Settings;
				return new Dictionary<string, double>
				{
					[nameof(EFPhase.Placement)] = 2, [nameof(EFPhase.PreCentering)] = 1, [nameof(EFPhase.GuideCentered)] = 1,
					[nameof(EFPhase.Grip)] = 0.5, [nameof(EFPhase.Closed)] = 0.5, [nameof(EFPhase.Release)] = 0.5,
					[nameof(EFPhase.UnloadA)] = 0.5, [nameof(EFPhase.UnloadHorizontal)] = 2, [nameof(EFPhase.UnloadComplete)] = 0.5,
					[nameof(EFPhase.Assemble)] = 0, [nameof(EFPhase.GripperDescend)] = 0, [nameof(EFPhase.StartZBWEngage)] = 0,
					[nameof(EFPhase.StartZBWRelease)] = 0, [nameof(EFPhase.UnloadBlank)] = 0,
					["Degree"] = 1.0 / s.FoldBladeSpeed, ["Quarter"] = s.FoldRotateTime, ["HandQuarter"] = 2 * s.FoldRotateTime,
				};
			}
		}

		/// <summary>The ENW tools in use, in order of preference (those with a tool file)</summary>
		public IReadOnlyList<ENWTool> ENWTools => MCConfig.FENWTools.Select(ENWTool.Get).Where(a => a != null).ToList();

		/// <summary>The ZBW blades in use, in order of preference (those with a tool file)</summary>
		public IReadOnlyList<ZBWBlade> ZBWBlades => MCConfig.FZBWBlades.Select(ZBWBlade.Get).Where(a => a != null).ToList();

		/// <summary>The inventory file of the machine</summary>
		public string InventoryFile => $"mc:{Id}/ftools.inv";

		/// <summary>The segments of a tool (length, quantity): as the inventory holds them, else the lengths its tool
		/// file lists with none of each, else one piece as long as the machine</summary>
		public List<Tuple<int, int>> GetToolInventory(string name, string type)
		{
			if (Inventory.TryGetValue(name, out var q))
				return [.. q];
			int[] lengths = type.ToUpperInvariant() switch
			{
				"ENW" => ENWTool.Get(name)?.Lengths,
				"ZBW" => ZBWBlade.Get(name)?.Lengths,
				_ => null,
			};
			return lengths is { Length: > 0 } ? lengths.Select(a => Tuple.Create(a, 0)).ToList() : [Tuple.Create((int) TableLength, 1)];
		}

		/// <summary>Sets the segments of a tool (kept until SaveToolInventory)</summary>
		public void SetToolInventory(string name, List<Tuple<int, int>> qty)
		{
			if (qty == null) Inventory.Remove(name);
			else Inventory[name] = [.. qty];
		}

		/// <summary>Writes the inventory file</summary>
		public void SaveToolInventory()
		{
			using var s = BA.OpenWrite(InventoryFile);
			using var w = new StreamWriter(s);
			foreach (var (name, q) in Inventory.OrderBy(a => a.Key, StringComparer.OrdinalIgnoreCase))
				w.WriteLine(name + " = " + string.Join(", ", q.Select(a => $"{a.Item1}:{a.Item2}")));
		}

		/// <summary>The longest piece of the tool that the inventory can make up to at most len (0 if none):
		/// the segments are added longest first while they fit</summary>
		public int GetComposableLength(string name, string type, double len)
		{
			double sum = 0;
			foreach (var (l, n) in GetToolInventory(name, type).OrderByDescending(a => a.Item1))
				for (int i = 0; i < n && sum + l <= len + 1e-6; i++)
					sum += l;
			return (int) sum;
		}

		/// <summary>Forgets the tools read (after the tool setup changed); the inventory set is kept</summary>
		public void ResetTools()
		{
			ENWTool.FlushCache();
			ZBWBlade.FlushCache();
			FoldBlade.FlushCache();
		}

		Dictionary<string, List<Tuple<int, int>>> Inventory => mInventory ??= ReadInventory();
		Dictionary<string, List<Tuple<int, int>>> mInventory;

		Dictionary<string, List<Tuple<int, int>>> ReadInventory()
		{
			var dict = new Dictionary<string, List<Tuple<int, int>>>(StringComparer.OrdinalIgnoreCase);
			if (Id == null || !BA.ExistsRead(InventoryFile)) return dict;
			foreach (var line in BA.ReadAllLines(InventoryFile))
			{
				int eq = line.IndexOf('=');
				if (eq <= 0 || line.TrimStart().StartsWith('#')) continue;
				var list = new List<Tuple<int, int>>();
				foreach (var item in line[(eq + 1)..].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					var p = item.Split(':');
					if (p.Length == 2 && int.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int l)
									  && int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
						list.Add(Tuple.Create(l, n));
				}
				dict[line[..eq].Trim()] = list;
			}
			return dict;
		}
	}
}
