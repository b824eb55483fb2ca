using System.Globalization;
using Flux.Internal;

namespace Flux
{
	/// <summary>A fold setup file (.fsetup): the order of the sides with how each is held and turned, and the
	/// unloading turn, saved from one part and put on another with sides of the same names. One side a line:
	/// "Side name flipped gripper grip centerX centerY pushIn interCenter"; then "Unload angle".</summary>
	public static class FoldSetupData
	{
		public static void Save(string file, FoldOp op)
		{
			var tech = op.Tech;
			using var w = new StreamWriter(file);
			foreach (var s in tech.Sections)
				w.WriteLine(string.Format(CultureInfo.InvariantCulture, "Side {0} {1} {2} {3} {4} {5} {6} {7}", s.Name, s.Flipped, s.GripperKind, s.GripType,
										  s.CenterShift.X, s.CenterShift.Y, s.DYPushIn, s.UseInterCenter));
			w.WriteLine(string.Format(CultureInfo.InvariantCulture, "Unload {0}", tech.UnloadInfo.RotAngle));
		}

		/// <summary>Puts a saved setup on the technology of op: the sides named in the file in its order (the others
		/// after them), held and turned as saved; lines that do not fit are passed over</summary>
		public static void Load(string file, FoldOp op)
		{
			var tech = op.Tech;
			var req = new FoldSeqRequest();
			static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
			foreach (var line in File.ReadAllLines(file))
			{
				var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (a.Length == 2 && a[0] == "Unload" && double.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double ang))
					tech.UnloadInfo.RotAngle = ang;
				if (a.Length != 9 || a[0] != "Side" || tech.Sections.FirstOrDefault(s => s.Name == a[1]) is not { } sec) continue;
				try
				{
					req.Sides.Add(new FoldSeqRequest.Side(sec) { Flipped = bool.Parse(a[2]) });
					sec.GripperKind = Enum.Parse<EFGripper>(a[3]);
					sec.GripType = Enum.Parse<FZCode.EGrip>(a[4]);
					sec.CenterShift = new Vector2(D(a[5]), D(a[6]));
					sec.DYPushIn = D(a[7]);
					sec.UseInterCenter = bool.Parse(a[8]);
				}
				catch (Exception e) when (e is FormatException or ArgumentException) { }
			}
			FTooler.Retool(tech, req);
		}
	}
}
