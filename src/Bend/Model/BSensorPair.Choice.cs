namespace Flux
{
	/// <summary>The sensor pairs a punch can carry, which of them suit the bends made with a mount, and the check of a
	/// pair against a bend's thickness and angle.</summary>
	public sealed partial class BSensorPair
	{
		/// <summary>The name shown in the panels: name and disk spacing</summary>
		public string NiceName => $"{name} ({spacing:0.#} mm)";

		/// <summary>The pair against op: what it measures in the part's material (sel), whether the bend is out of it
		/// (over: its thickness or included angle), and whether that is for the included angle being under the least</summary>
		public (Range sel, bool over, bool minAngle) CheckThicknessAndAngle(BendOp op)
		{
			var sel = GetRange(Material.Find(op.Tech.MatlName ?? "", true));
			double deg = op.IntAngle * 180 / Math.PI;
			bool minAngle = deg < sel.Angle.Min;
			bool over = !sel.Thickness.Contains(op.Thickness) || !sel.Angle.Contains(deg);
			return (sel, over, minAngle);
		}

		/// <summary>Reads the pairs from a list "name:spacing, ..." (a bare number n is the pair "Sn" of spacing n)</summary>
		public static BSensorPair[] Parse(string list)
			=> (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(e =>
			   {
				   var parts = e.Split(':');
				   var num = parts[^1].Trim();
				   return double.TryParse(num, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s)
					   ? new BSensorPair(parts.Length > 1 ? parts[0].Trim() : "S" + num, s) : null;
			   }).Where(a => a != null).ToArray();
	}

	public sealed partial class BPunch
	{
		/// <summary>The angle-sensor pairs the punch can carry ("name:spacing, ..."; blank: none)</summary>
		public string SensorPairs { get; set; } = "";
	}

	public partial class BendMount
	{
		/// <summary>The sensor pairs the mount's punch can carry; with onlyFitting those that measure at least minBends
		/// of the bends made on the mount (thickness and included angle within the pair's range), narrowest first</summary>
		public BSensorPair[] GetPossibleSensorPairs(bool onlyFitting, int minBends)
		{
			var pairs = BSensorPair.Parse((Tool as BPunch)?.SensorPairs).OrderBy(a => a.Spacing).ToArray();
			if (!onlyFitting) return pairs;
			var ops = Setup?.Owner?.Ops.Where(o => o.PunchMounts.Contains(this)).ToList() ?? [];
			int need = Math.Min(Math.Max(minBends, 1), Math.Max(ops.Count, 1));
			return pairs.Where(p => ops.Count == 0 || ops.Count(o => !p.CheckThicknessAndAngle(o).over) >= need).ToArray();
		}
	}
}
