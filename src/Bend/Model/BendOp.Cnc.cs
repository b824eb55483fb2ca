namespace Flux
{
	/// <summary>The CNC values of a bend (the per-bend table, BSheet): the ram cycle's heights and speeds, the guard's box,
	/// the backgauge's step change, the controller's M-functions, the angle control's usable modes. The bend is a settings
	/// site over its technology (and so its brake).</summary>
	public partial class BendOp : ISheafSite
	{
		public Dictionary<SH, object> SHDict { get; set; }
		public ISheafSite SHParent => Tech;
		public string SHName => 263.XL(SeqNo + 1);

		/// <summary>The bend's ram and backgauge values (the keyed ones set at the bend over its technology's and brake's)</summary>
		public BendOpSettings Settings => mSettings ??= new(this);
		BendOpSettings mSettings;

		/// <summary>The flat distance from the bend line to the part's edge on each side (as GetFlangeSizes: 99999 if none), each the
		/// longest of its measures at the middle of the line's longest piece on the part and where the fingers stand (GaugeDepth's points)</summary>
		(double tH, double bH) FlangeDepths
		{
			get
			{
				var hs = FingerXs(Tech.BMachine?.BGCount ?? 2, 1e-3).Select(AtTableX).Prepend(MidOnPart).Select(p => { Lines[0].GetFlangeSizes(p, out double tH, out double bH, out _, out _); return (tH, bH); }).ToArray();
				return (hs.Select(a => a.tH).Where(a => a < 99999).DefaultIfEmpty(99999).Max(), hs.Select(a => a.bH).Where(a => a < 99999).DefaultIfEmpty(99999).Max());
			}
		}

		/// <summary>The shorter and longer flat distance from the bend line to the part's edge (FlangeDepths)</summary>
		(double Short, double Long) FlangeSizes
		{
			get
			{
				var (tH, bH) = FlangeDepths;
				var f = new[] { tH, bH }.Where(a => a < 99999).DefaultIfEmpty(0).ToArray();
				return (f.Min(), f.Max());
			}
		}

		/// <summary>The height of the guard's box (mm over the die top): until set, how high the longer flange rises as the
		/// bend closes (each flange turns up by half the angle) plus the thickness</summary>
		public double BoxHeight
		{
			get => mBoxHeight ??= FlangeSizes.Long * Math.Sin(Math.Min(Math.Abs(Angle) / 2, Math.PI / 2)) + Thickness;
			set => mBoxHeight = value;
		}
		double? mBoxHeight;

		/// <summary>The mute point of a hem's flattening (mm over the die top): until set, over the pre-bent flange's top
		/// (its length times the sine of the pre-bend angle, plus the thickness), 16 to 50 mm, not under the hem punch's least</summary>
		public float HemMutePoint
		{
			get
			{
				if (mHemMutePoint is float v) return v;
				double rise = FlangeSizes.Short * Math.Abs(Math.Sin(Lines[0].PrebendAngle)) + Thickness;
				double min = PunchMounts.Select(a => a.Tool).Where(a => a.IsHemPunch).OfType<BPunch>().Select(a => a.MinHemMutePoint).DefaultIfEmpty(16).Max();
				return (float)Math.Clamp(rise, Math.Max(16, min), Math.Max(50, min));
			}
			set => mHemMutePoint = value;
		}
		float? mHemMutePoint;

		/// <summary>The mute point: the height over the sheet where the ram slows from closing to pinching</summary>
		public double MutePosition
		{
			get => Settings.RamZSafety;
			set => Settings.RamZSafety = (float)value;
		}

		/// <summary>The position of the guard's I axis (a brake with one, or a robot cell): the punch tip's height over the
		/// beam at the mute point; 0 without one</summary>
		public double IAxisPosition => Tech.BMachine?.IAxisType > 0 || Tech.Robotic ? DieHeight + Thickness + MutePosition : 0;

		/// <summary>The length of the bend the tools deform: the bend lines' pieces under both a punch and a die (the whole
		/// bend length while the station has no tools)</summary>
		public double DeformingLength
		{
			get
			{
				var punches = PunchMounts.Select(a => a.XSpan).ToList();
				var dies = DieMounts.Select(a => a.XSpan).ToList();
				if (punches.Count == 0 || dies.Count == 0) return BendLength;
				return XSpans.Sum(s => punches.Sum(p => dies.Sum(d =>
					Math.Max(0, Math.Min(s.Max + MappingX, Math.Min(p.Max, d.Max)) - Math.Max(s.Min + MappingX, Math.Max(p.Min, d.Min))))));
			}
		}

		/// <summary>The height of the punch over its tip</summary>
		public double PunchHeight => PunchMounts.Select(a => a.Tool.Height).DefaultIfEmpty(0).Max();

		/// <summary>When the backgauge goes to the next step (after the wait BGTransitionDelay in the settings for Time)</summary>
		public Sheaf.EBGTransition BGTransition { get; set; }

		/// <summary>The ram's bending speed (mm/s): until set, 10 mm/s or the brake's most for the die's V if less</summary>
		public float BendSpeed
		{
			get => mBendSpeed ?? (float)Math.Min(10, Tech.BMachine?.GetMaxBendSpeed(UsedDie?.VWidth ?? 10) ?? 10);
			set => mBendSpeed = value;
		}
		float? mBendSpeed;

		/// <summary>The most the ram opens over the sheet: the brake's opening less the tools' heights</summary>
		public double MaxOpenStroke => (Tech.BMachine?.OpenHeight ?? 0) - PunchHeight - DieHeight;

		/// <summary>How far the ram opens over the sheet after the bend (mm): the most until set. OpenStrokeTr is the same
		/// opening as a Trumpf controller counts it, from the mute point.</summary>
		public float OpenStroke
		{
			get => mOpenStroke ?? (float)MaxOpenStroke;
			set => mOpenStroke = value;
		}
		float? mOpenStroke;
		public float OpenStrokeTr
		{
			get => (float)(OpenStroke - MutePosition);
			set => OpenStroke = (float)(value + MutePosition);
		}

		/// <summary>The opening was set by hand (the cell's planning keeps it)</summary>
		public bool IsOpenStrokeLocked { get; set; }

		/// <summary>The robot's way out of the bend (null drops it; it is made afresh when next read)</summary>
		public BendRouting Routing
		{
			get => mRouting ??= new BendRouting(this);
			set => mRouting = value;
		}
		BendRouting mRouting;

		/// <summary>Is the controller's M-function n (1 to 4, BendMachine.Extra "CMFunc{n}") on for this bend? Until set,
		/// the function's default (its entry's first character, 1 on)</summary>
		public bool GetCMFValue(int n)
			=> mCMF.TryGetValue(n, out var on) ? on : Tech.BMachine?.Extra.SafeGet($"CMFunc{n}", "0").StartsWith('1') == true;
		public void SetCMFValue(int n, bool on)
		{
			mCMF[n] = on;
			Tech.CodeDirty = true;
		}
		readonly Dictionary<int, bool> mCMF = [];

		public EACBMode		ACBMode		=> ACB.Mode;
		public EACBSystem	ACBSystem	=> ACB.System;

		/// <summary>The angle-control modes the bend cannot use, each with its reason (ACBSettings.Reason...): measuring
		/// modes without angle control on the brake or with a flange shorter than the sensors need, Reference without an
		/// earlier bend of the same angle to take the springback from</summary>
		public Dictionary<EACBMode, int> BadACModes
		{
			get
			{
				var bad = new Dictionary<EACBMode, int>();
				var bm = Tech.BMachine;
				int measure = bm?.HasAnyACB != true ? ACBSettings.ReasonNoACB
							: FlangeSizes.Short < new BendCAMSettings(this).ACB2SensorLength ? ACBSettings.ReasonFlangeShort : 0;
				if (measure != 0)
					foreach (var m in new[] { EACBMode.Laser, EACBMode.Springback, EACBMode.Pre, EACBMode.Dim }) bad[m] = measure;
				if (!Tech.Ops.Take(Math.Max(SeqNo, 0)).Any(a => !a.IsSkipped && Math.Abs(a.Angle - Angle) < Math.PI / 360))
					bad[EACBMode.Reference] = ACBSettings.ReasonNoReference;
				return bad;
			}
		}
	}

	/// <summary>The robot's way out of a bend (the cell's extraction): the ram opening the gripper needs to take the part
	/// out, the bend's own opening until set by hand.</summary>
	public sealed class BendRouting(BendOp op)
	{
		public BendOp	Op			=> op;
		/// <summary>The ram's opening over the sheet (mm) for the extraction</summary>
		public double	RamOpening	=> mRamOpening ?? op.OpenStroke;
		/// <summary>The opening was set by hand (the cell's planning keeps it)</summary>
		public bool		IsRamOpeningSet => mRamOpening != null;
		double? mRamOpening;

		/// <summary>The extraction, as the panel shows it: the ram opening the part is taken out with (set or the bend's)</summary>
		public string	Out			=> $"{RamOpening:0.#} mm" + (IsRamOpeningSet ? " (set)" : "");

		/// <summary>Sets the opening from the table, within the brake's free opening</summary>
		public void SetRamOpeningUI(double v)
		{
			mRamOpening = Math.Clamp(v, 0, Math.Max(op.MaxOpenStroke, 0));
			op.Tech.CodeDirty = true;
		}
	}
}
