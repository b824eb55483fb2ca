using System.Globalization;

namespace Flux
{
	/// <summary>The tools of a press brake's inventory, read from a text file, one tool a line:
	/// "punch P88 height=120 angle=88 radius=0.8 width=26 maxload=1000 pieces=100x2,200x1 group=Straight toolgroup=P88" (angles in degrees,
	/// lengths in mm, pieces as length x count; "die" takes v= instead of width=; # starts a comment).</summary>
	public class BToolLibrary
	{
		public List<BTool> Tools { get; } = [];

		/// <summary>The library's name (its file's, without the extension)</summary>
		public string Name { get; set; }

		public IEnumerable<BPunch>	Punches	=> Tools.OfType<BPunch>();

		/// <summary>The lengths of the pieces of the tool this library has in stock (a piece once per count; empty when
		/// the library has no such tool)</summary>
		public IEnumerable<BTool.Piece> this[BTool tool]
			=> Tools.FirstOrDefault(a => a == tool || a.Kind == tool.Kind && a.Name == tool.Name) is { } t
				? t.Stock.Where(a => a.Key > 0).SelectMany(a => Enumerable.Repeat(new BTool.Piece(a.Key), Math.Max(a.Value, 0))) : [];
		public IEnumerable<BDie>	Dies	=> Tools.OfType<BDie>();

		/// <summary>The largest inner radius the tools can coin (bottom with the punch tip): the largest punch radius
		/// in the default press brake's inventory</summary>
		public static double MaxCoiningRadius => BendMachine.Default?.Inventory.Punches.Select(a => a.Radius).DefaultIfEmpty(0).Max() ?? 0;

		public static BToolLibrary Parse(IEnumerable<string> lines)
		{
			var lib = new BToolLibrary();
			foreach (var raw in lines)
			{
				var line = raw.Split('#')[0].Trim();
				if (line.Length == 0) continue;
				var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length < 2) continue;
				BTool tool = words[0].ToLowerInvariant() switch {
					"punch"		=> new BPunch(words[1]),
					"die"		=> new BDie(words[1]),
					"adapter"	=> new BAdapter(words[1]),
					_			=> null };
				if (tool == null) continue;
				foreach (var kv in words.Skip(2).Select(a => a.Split('=', 2)).Where(a => a.Length == 2))
				{
					if (kv[0] == "pieces")
					{
						foreach (var p in kv[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
						{
							var lc = p.Split('x');
							int len = int.Parse(lc[0], CultureInfo.InvariantCulture);
							tool.Stock[len] = tool.Stock.GetValueOrDefault(len) + (lc.Length > 1 ? int.Parse(lc[1], CultureInfo.InvariantCulture) : 1);
						}
						continue;
					}
					if (kv[0] is "group" or "toolgroup")
					{	if (kv[0] == "group") tool.Group = kv[1]; else tool.ToolGroup = kv[1];
						continue;
					}
					double v = double.Parse(kv[1], CultureInfo.InvariantCulture);
					switch (tool, kv[0])
					{
					case (_, "height"):				tool.Height = (float)v; break;
					case (_, "maxload"):			tool.MaxLoad = v; break;
					case (BPunch p, "angle"):		p.Angle = (float)v; break;
					case (BPunch p, "radius"):		p.Radius = v; break;
					case (BPunch p, "width"):		p.Width = v; break;
					case (BDie d, "angle"):			d.Angle = v; break;
					case (BDie d, "radius"):		d.Radius = v; break;
					case (BDie d, "v"):				d.VWidth = v; break;
					case (BAdapter a, "extender"):	a.IsExtender = v != 0; break;
					case (BAdapter a, "dvholder"):	a.IsDVHolder = v != 0; break;
					}
				}
				tool.Owner = lib;
				lib.Tools.Add(tool);
			}
			return lib;
		}

		/// <summary>Reads a library file (an empty library if there is none)</summary>
		public static BToolLibrary Load(string file)
		{
			var lib = BA.ExistsRead(file) ? Parse(BA.ReadAllLines(file)) : new BToolLibrary();
			lib.Name = Path.GetFileNameWithoutExtension(file);
			return lib;
		}

		/// <summary>The die for a bend of thickness t and inner radius r: in air bending the inner radius is about
		/// V / 6, so the die whose V is closest to 6 r (at least 6 t, so the flange bridges it) among those in stock</summary>
		public BDie BestDie(double t, double r)
		{
			double want = Math.Max(6 * r, 6 * t);
			return Dies.Where(a => a.InventoryLen > 0).OrderBy(a => Math.Abs(a.VWidth - want)).FirstOrDefault();
		}

		/// <summary>The punch for an inner radius r: the sharpest punch whose tip radius does not exceed r (else the
		/// smallest radius), among those in stock</summary>
		public BPunch BestPunch(double r)
		{
			var stocked = Punches.Where(a => a.InventoryLen > 0).ToList();
			return stocked.Where(a => a.Radius <= r + 1e-9).OrderByDescending(a => a.Radius).FirstOrDefault()
				?? stocked.OrderBy(a => a.Radius).FirstOrDefault();
		}
	}
}
