using System.Globalization;
using System.IO.Compression;

namespace Flux
{
	/// <summary>A tool of a panel bender read from its tool file "ftool:&lt;name&gt;.tdata" (a zip holding data.ini,
	/// section [Data], and the profile drawing profile.dxf). The sizes are in mm, the tonnage in N per m.</summary>
	public abstract class FoldTool
	{
		protected FoldTool(string name, IniFile ini)
		{
			Name = name;
			Height = D(ini, "Height");
			Radius = D(ini, "Radius");
			Tonnage = D(ini, "Tonnage");
			AirGap = D(ini, "AirGap");
			Lengths = ini.GetS("Lengths").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
						 .Select(a => int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0)
						 .Where(a => a > 0).ToArray();
		}

		public string Name { get; }
		public double Height { get; }
		public double Radius { get; }
		public double Tonnage { get; }

		/// <summary>The air gap the tool leaves over the sheet when it folds (mm; 0: not given)</summary>
		public double AirGap { get; }

		/// <summary>The lengths of the segments the tool is made of (as its file lists them)</summary>
		public int[] Lengths { get; }

		/// <summary>The tool's number on the machine: its place in the machine's list of tools in use, from 1 (0 if not in use)</summary>
		public abstract int GetID(FoldMachine mc);

		/// <summary>The tool file's name</summary>
		public static string FileOf(string name) => $"ftool:{name}.tdata";

		protected static double D(IniFile ini, string key)
			=> double.TryParse(ini.GetS(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

		/// <summary>Reads the [Data] section of a tool file (null if missing or not a fold tool)</summary>
		protected static IniFile ReadData(string name)
		{
			try
			{
				using var s = BA.OpenRead(FileOf(name));
				if (s == null) return null;
				using var z = new ZipArchive(s, ZipArchiveMode.Read);
				var ini = z.GetIni("data.ini", "Data");
				return ini != null && ini.GetS("Class").StartsWith("Fold-", StringComparison.OrdinalIgnoreCase) ? ini : null;
			}
			catch (InvalidDataException) { return null; }
		}
	}
}
