using System.Globalization;

namespace Flux
{
	/// <summary>A setup of the press brake: the tools mounted along the table for a run of bends. Stations are the
	/// groups of upper and lower mounts that overlap along the table (a bend is made in one station).</summary>
	public partial class BendSetup
	{
		public BendSetup(BendTech owner) => Owner = owner;

		public BendTech		Owner		{ get; set; }
		public BendMachine	BMachine	=> Owner?.BMachine;
		public List<BendMount> Mounts	{ get; } = [];

		/// <summary>Gap kept between two stations (mm)</summary>
		public const double StationGap = 50;

		/// <summary>The stations: mounts whose spans overlap, left to right</summary>
		public List<List<BendMount>> StationGroups
		{
			get
			{
				var groups = new List<List<BendMount>>();
				foreach (var m in Mounts.OrderBy(a => a.XSpan.Min))
				{
					var last = groups.LastOrDefault();
					if (last != null && last.Max(a => a.XSpan.Max) > m.XSpan.Min + 1e-6) last.Add(m);
					else groups.Add([m]);
				}
				return groups;
			}
		}

		/// <summary>Is the setup centred on the table (its stations as a whole)?</summary>
		public bool IsCentered
		{
			get
			{
				if (Mounts.Count == 0 || BMachine == null) return true;
				double min = Mounts.Min(a => a.XSpan.Min), max = Mounts.Max(a => a.XSpan.Max);
				return Math.Abs((min + max) / 2) < 0.5;
			}
		}

		/// <summary>Moves all mounts so the setup is centred on the table (or, with center false, starts at the table's left end)</summary>
		public void DoCenter(bool center = true)
		{
			if (Mounts.Count == 0 || BMachine == null) return;
			double min = Mounts.Min(a => a.XSpan.Min), max = Mounts.Max(a => a.XSpan.Max);
			double dx = center ? -(min + max) / 2 : -BMachine.TableLength / 2 - min;
			foreach (var m in Mounts) m.MountPt = new Point3(m.MountPt.X + dx, m.MountPt.Y, m.MountPt.Z);
		}

		/// <summary>Adds a mount of the kind for the bend op: its tool (else the library's best), composed from the stock
		/// to the bend's length, placed under the bend if that room is free, else right of the other mounts of that
		/// kind. Returns null with err set to 1 if it does not fit the table, 2 if no tool can make it.</summary>
		public BendMount AddMount(BTool.EKind kind, BendOp op, ref int err)
		{
			var lib = Owner?.Inventory;
			BTool tool = kind == BTool.EKind.Punch ? op.UsedPunch ?? lib?.BestPunch(op.Radius)
					   : kind == BTool.EKind.Die ? op.UsedDie ?? lib?.BestDie(op.Thickness, op.Radius) : null;
			var (min, max) = op.XFullSpan;
			var mount = tool == null ? null : BendMount.Compose(tool, this, null, (int)Math.Ceiling(max - min));
			if (mount == null) { err = 2; return null; }
			double len = mount.Length, table = BMachine?.TableLength ?? double.MaxValue;
			var same = Mounts.Where(a => a.Tool.Kind == kind).ToList();
			double center = op.MappingX + (min + max) / 2;
			bool free(double c) => c - len / 2 >= -table / 2 && c + len / 2 <= table / 2
				&& same.All(a => c + len / 2 + StationGap <= a.XSpan.Min || c - len / 2 - StationGap >= a.XSpan.Max);
			if (!free(center))
				center = same.Count == 0 ? 0 : same.Max(a => a.XSpan.Max) + StationGap + len / 2;
			if (!free(center)) { err = 1; return null; }
			mount.MountPt = new Point3(center, 0, 0);
			Mounts.Add(mount);
			return mount;
		}

		/// <summary>Writes the setup: one mount a line, "punch|die|adapter tool-name centre piece+piece..."</summary>
		public void Save(string file)
		{
			using var w = new StreamWriter(file);
			foreach (var m in Mounts)
				w.WriteLine(FormattableString.Invariant($"{m.Tool.Kind.ToString().ToLowerInvariant()} {m.Tool.Name} {m.MountPt.X:0.###} {string.Join("+", m.Pieces)}"));
		}

		/// <summary>Reads a setup saved by Save; tools are looked up in the default machine's inventory (unknown tools are skipped)</summary>
		public static BendSetup Load(string file)
		{
			var setup = new BendSetup(null);
			var lib = BendMachine.Default?.Inventory;
			foreach (var line in File.ReadAllLines(file).Select(a => a.Trim()).Where(a => a.Length > 0))
				setup.ReadMount(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), lib);
			return setup;
		}

		/// <summary>The setup of a bend program (the "T" tool lines that GenAllOutputs writes)</summary>
		public static BendSetup LoadFromBNC(string file, BendTech tech)
		{
			var setup = new BendSetup(tech);
			foreach (var line in File.ReadAllLines(file).Select(a => a.Trim()).Where(a => a.StartsWith("T ")))
				setup.ReadMount(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray(), tech.Inventory);
			return setup;
		}

		void ReadMount(string[] w, BToolLibrary lib)
		{
			var tool = w.Length < 4 ? null : lib?.Tools.FirstOrDefault(a => a.Name == w[1] && a.Kind.ToString().Equals(w[0], StringComparison.OrdinalIgnoreCase));
			if (tool != null)
				Mounts.Add(new BendMount(tool, this, w[3].Split('+').Select(a => new BTool.Piece(a)), double.Parse(w[2], CultureInfo.InvariantCulture)));
		}
	}
}
