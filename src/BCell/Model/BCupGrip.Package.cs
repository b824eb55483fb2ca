using System.IO.Compression;
using System.Text;

namespace Flux
{
	/// <summary>The gripper as a package (a zip of its data, for export and for the gripper designer) and its build
	/// plan (the plate and its cups as the shop builds them).</summary>
	public partial class BCupGrip
	{
		/// <summary>A gripper with cups has a plan to build it by</summary>
		public bool HasBuildPlan => NCups > 0;
		/// <summary>A gripper with cups can be packed for the gripper designer</summary>
		public bool HasZipPackage => NCups > 0;

		/// <summary>The gripper's data: name, size (mm), weight (kg), then a line per cup: x|y|cup type|group</summary>
		string DataText()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"NAME|{Name}");
			sb.AppendLine($"SIZE|{Size.X.ToS(3)}|{Size.Y.ToS(3)}|{Size.Z.ToS(3)}");
			sb.AppendLine($"WEIGHT|{Weight.ToS(3)}");
			foreach (var c in Cups)
				sb.AppendLine($"CUP|{c.Pos.X.ToS(3)}|{c.Pos.Y.ToS(3)}|{BSuctionCup.All[Math.Clamp(c.Type, 0, BSuctionCup.All.Count - 1)].Name}|{c.Group}");
			return sb.ToString();
		}

		/// <summary>Writes the gripper's package (a zip holding gripper.txt, its data) to a file</summary>
		public void SaveAs(string filename)
		{
			using var fs = File.Create(filename);
			using var zip = new ZipArchive(fs, ZipArchiveMode.Create);
			using var w = new StreamWriter(zip.CreateEntry("gripper.txt").Open());
			w.Write(DataText());
		}

		/// <summary>Writes the gripper's package to a temporary file and returns the file's path</summary>
		public string GetZipPackage()
		{
			string fn = Path.Combine(Path.GetTempPath(), $"{FX.SanitizeFilename(Name)}.zip");
			SaveAs(fn);
			return fn;
		}

		/// <summary>Writes the build plan: the plate's size and weight, then each cup's place, type and group, and the
		/// count of cups of each type</summary>
		public void SaveBuildPlan(string filename)
		{
			var sb = new StringBuilder();
			sb.AppendLine($"Gripper {Name}");
			sb.AppendLine($"Plate {Size.X.ToS(1)} x {Size.Y.ToS(1)} mm, height {Size.Z.ToS(1)} mm, {Weight.ToS(1)} kg");
			sb.AppendLine("Cup\tX\tY\tType\tGroup");
			for (int i = 0; i < Cups.Count; i++)
				sb.AppendLine($"{i + 1}\t{Cups[i].Pos.X.ToS(1)}\t{Cups[i].Pos.Y.ToS(1)}\t{TypeOf(i, null).Name}\t{Cups[i].Group}");
			foreach (var g in Enumerable.Range(0, Cups.Count).GroupBy(i => TypeOf(i, null).Name))
				sb.AppendLine($"{g.Key} x {g.Count()}");
			File.WriteAllText(filename, sb.ToString());
		}
	}
}
