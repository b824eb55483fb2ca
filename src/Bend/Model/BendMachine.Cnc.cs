namespace Flux
{
	/// <summary>What the brake's controller offers the per-bend CNC values (BSheet): its name, safety systems, angle
	/// control, backgauge axes, bending speed and M-functions, and the extra values of its folder.</summary>
	public partial class BendMachine
	{
		/// <summary>The controller's name ("TruBend 8000", "Delem DA-66T"...): until set, the extra value NCName, else the machine's name</summary>
		public string	NCName
		{
			get => mNCName ?? Extra.GetValueOrDefault("NCName") ?? Name ?? "";
			set => mNCName = value;
		}
		string mNCName;

		/// <summary>Extra controller values, read from mc:&lt;id&gt;/extra.txt (lines "key = value"; "CMFunc1" to "CMFunc4"
		/// name the M-functions, their first character 0 or 1 their default state)</summary>
		public Dictionary<string, string> Extra
		{
			get
			{
				if (mExtra != null) return mExtra;
				mExtra = [];
				string file = $"mc:{Id}/extra.txt";
				if (Id != null && BA.ExistsRead(file))
					foreach (var kv in BA.ReadAllLines(file).Select(a => a.Split('#')[0].Split('=', 2)).Where(a => a.Length == 2))
						mExtra[kv[0].Trim()] = kv[1].Trim();
				return mExtra;
			}
			set => mExtra = value;
		}
		Dictionary<string, string> mExtra;

		/// <summary>The controller has M-functions a bend switches</summary>
		public bool		HasAnyCMFuncs	=> Enumerable.Range(1, 4).Any(n => Extra.TryGetValue($"CMFunc{n}", out var s) && (s.StartsWith('0') || s.StartsWith('1')));

		public bool		IsTouchPoint	=> NCName.ContainsIC("TouchPoint");
		public bool		IsTasc6000		=> NCName.ContainsIC("Tasc");

		/// <summary>A light guard protects the operator (its mode and box set per bend); it is a DSP system</summary>
		public bool		HasBendGuard		{ get => Settings.HasBendGuard; set => Settings.HasBendGuard = value; }
		public bool		HasDSPSafetySystem	{ get; set; }
		/// <summary>The kind of the guard's I axis (0: none)</summary>
		public int		IAxisType			{ get; set; }

		/// <summary>Angle control by classic (cabled) or wireless sensors in the tools</summary>
		public bool		HasACBClassic		{ get => Settings.HasACBClassic; set => Settings.HasACBClassic = value; }
		public bool		HasACBWireless		{ get => Settings.HasACBWireless; set => Settings.HasACBWireless = value; }
		public bool		HasAnyACB			=> HasACBLaser || HasACBClassic || HasACBWireless;

		/// <summary>The backgauge retracts diagonally (in X, Y and Z at once); its fingers retract by one value; its Z axes
		/// move together; its X is set by hand</summary>
		public bool		CanBGMoveDiagonal	{ get; set; }
		public bool		BGRetractTogether	{ get; set; }
		public bool		BGZTogether			{ get; set; }
		public bool		BGXManual			{ get; set; }

		/// <summary>The ram's fastest bending speed (mm/s), and the fastest the sheet may turn in the die (rad/s)</summary>
		public double	MaxBendSpeed		{ get; set; } = 20;
		public double	MaxBendTurnRate		{ get; set; } = 2;

		/// <summary>The fastest bending speed in a die of V width vWidth: at the stroke's start the sheet turns at 4 v / V
		/// (depth V/2 tan(a/2)), kept under MaxBendTurnRate, and not over MaxBendSpeed</summary>
		public double GetMaxBendSpeed(double vWidth) => Math.Min(MaxBendSpeed, MaxBendTurnRate * Math.Max(vWidth, 0) / 4);

		/// <summary>The choices of a setting: the backgauge's first moves</summary>
		public override List<object> GetValues(SH sh)
			=> sh == SH.BendInitialMoveStrategy ? [.. Enum.GetValues<Sheaf.EBGMovePath>().Cast<object>()] : base.GetValues(sh);
	}
}
