using System.Globalization;

namespace Flux
{
	/// <summary>Reads a bend program written by BendTech.GenAllOutputs: its tool lines and strokes, each a record of
	/// its words; Dump lists them readably.</summary>
	public class BNCReader
	{
		public BNCReader(string file)
		{
			foreach (var raw in File.ReadAllLines(file))
			{
				var line = raw.Trim();
				if (line.Length == 0 || line.StartsWith(';')) continue;
				var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				var values = w.Skip(2).Select(a => a.Split('=', 2)).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
				if (w[0] == "T") Tools.Add(w);
				else if (w[0] == "B") Bends.Add((w[1], values));
			}
		}

		/// <summary>The tool lines, as words</summary>
		public List<string[]> Tools { get; } = [];
		/// <summary>The strokes: their tag and named values</summary>
		public List<(string Tag, Dictionary<string, string> Values)> Bends { get; } = [];

		/// <summary>Writes the program as a readable listing (with details: every value of each stroke)</summary>
		public void Dump(string file, bool details)
		{
			using var w = new StreamWriter(file);
			foreach (var t in Tools)
				w.WriteLine($"Tool {t.ElementAtOrDefault(1)} {t.ElementAtOrDefault(2)} at {t.ElementAtOrDefault(3)}: {t.ElementAtOrDefault(4)}");
			foreach (var (tag, v) in Bends)
			{
				w.WriteLine($"Bend {tag}: {v.GetValueOrDefault("A")}° R{v.GetValueOrDefault("R")} gauge {v.GetValueOrDefault("X")}");
				if (details)
					foreach (var kv in v) w.WriteLine($"    {kv.Key} = {kv.Value}");
			}
		}
	}
}
