using System.Globalization;
using System.Text;

namespace Flux
{
	/// <summary>The bending program: a plain text file for the sequence (the controller is a device nothing talks to).</summary>
	public partial class BendTech
	{
		/// <summary>The programs made last</summary>
		public List<ProgOutput> Outputs { get; } = [];

		/// <summary>The program text: the tools of each setup ("T kind name centre pieces"), then one line per stroke
		/// ("B seq A= angle to bend to with springback, R= radius, L= length, X= backgauge depth, Z=, R1=/R2= finger
		/// places, Y= ram depth below the die top, F= force kN, S= setup; the values the per-bend sheet sets: C= angle
		/// correction, V= bend speed, M= mute point (HM= a hem's), O= opening, D= dwell, VX=/VY= backgauge speeds, P1=/P2=
		/// the fingers' retraction x,y,z")</summary>
		public string MakeProgram()
		{
			var ci = CultureInfo.InvariantCulture;
			var sb = new StringBuilder();
			sb.AppendLine($"; Flux bend program: {Owner?.DisplayName}");
			sb.AppendLine(string.Format(ci, "; material {0} thickness {1:0.###} machine {2}", MatlName, Thickness, BMachine?.Id));
			var setups = Setups;
			for (int s = 0; s < setups.Count; s++)
				foreach (var m in setups[s].Mounts)
					sb.AppendLine(string.Format(ci, "T {0} {1} {2:0.###} {3} S={4}", m.Tool.Kind.ToString().ToLowerInvariant(), m.Tool.Name, m.MountPt.X, string.Join("+", m.Pieces), s + 1));
			foreach (var op in ValidOps)
			{
				var line = new StringBuilder(string.Format(ci, "B {0} A={1:0.###} R={2:0.###} L={3:0.#}", op.NavTag,
					(op.Angle + op.Springback) * 180 / Math.PI, op.Radius, op.BendLength));
				for (int g = 0; g < op.Gauges.Length; g++)
					line.Append(string.Format(ci, g == 0 ? " X={0:0.###} Z={1:0.###} R1={2:0.###}" : " R{3}={2:0.###}", op.Gauges[g].X, op.Gauges[g].Z, op.Gauges[g].R, g + 1));
				line.Append(string.Format(ci, " Y={0:0.###} F={1:0.#} S={2}", op.StrokeDepth, op.BendingForce, setups.IndexOf(op.Setup) + 1));
				var set = op.Settings;
				line.Append(string.Format(ci, " C={0:0.###} V={1:0.###} M={2:0.###}{3} O={4:0.###} D={5:0.###} VX={6:0.###} VY={7:0.###}", set.AngleCorrection,
					op.BendSpeed, op.MutePosition, op.IsHem ? string.Format(ci, " HM={0:0.###}", op.HemMutePoint) : "", op.OpenStroke, set.RamBendDelay, set.BGXSpeed, set.BGY1Speed));
				for (int g = 0; g < op.Gauges.Length; g++)
					line.Append(string.Format(ci, " P{0}={1:0.###},{2:0.###},{3:0.###}", g + 1, op.Gauges[g].Pullback.X, op.Gauges[g].Pullback.Y, op.Gauges[g].Pullback.Z));
				sb.AppendLine(line.ToString());
			}
			return sb.ToString();
		}

		/// <summary>Writes the program to the code destination (a relative one from the part's folder, the temp folder
		/// when the part has no file) as the part's name with the machine's NC extension; asking before replacing a file
		/// unless overwrite. None when the machine may not have NC (licence).</summary>
		public void GenAllOutputs(bool overwrite)
		{
			Outputs.Clear();
			if (BMachine?.IsNCAllowed != true)
			{	FX.Out(EOut.Code | EOut.Err, 1074);
				return;
			}
			string name = Owner?.DisplayName ?? "part";
			var folder = FX.ExpandPath(Settings.Outputs.BendCodeDestination, BMachine?.Id, name);
			var partDir = Owner?.Info.FileName is { Length: > 0 } f ? Path.GetDirectoryName(Path.GetFullPath(f)) : Path.GetTempPath();
			folder = Path.IsPathRooted(folder) ? folder : Path.GetFullPath(Path.Combine(partDir, folder));
			var file = Path.Combine(folder, FX.SanitizeFilename(Path.GetFileNameWithoutExtension(name)) + "." + (BMachine?.NCExtension ?? "bnc"));
			var output = new ProgOutput(ProgOutput.EKind.BNCCode, file) { Part = Owner, Text = MakeProgram() };
			Outputs.Add(output);
			try
			{
				if (File.Exists(file) && !overwrite)
				{	output.Status = ProgOutput.EStatus.Cancelled;
					return;
				}
				Directory.CreateDirectory(folder);
				File.WriteAllText(file, output.Text);
				output.Status = ProgOutput.EStatus.Success;
				CodeDirty = false;
			}
			catch (Exception e) when (e is IOException or UnauthorizedAccessException)
			{
				output.Status = ProgOutput.EStatus.Failure;
				output.Message = e.Message;
			}
		}
	}
}
