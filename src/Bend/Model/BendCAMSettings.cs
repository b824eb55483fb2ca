namespace Flux
{
	/// <summary>The bending settings of a press brake: its table, NC output and angle control (ACB) tolerances.</summary>
	public class BendCAMSettings : Sheaf
	{
		public BendCAMSettings(ISheafSite site) : base(site) { }

		[Length, Range(0, 20000, 10)]
		public float TableLength { get => GetF(SH.TableLength); set => Set(SH.TableLength, value); }

		public string NCExtension { get => GetS(SH.NCExtension); set => Set(SH.NCExtension, value); }

		/// <summary>How the brake's bends are calculated (BendMachine.BendCalc)</summary>
		public EBendCalc BendCalc { get => Get<EBendCalc>(SH.BendCalc); set => Set(SH.BendCalc, value); }

		/// <summary>The measured angle's deviation (degrees) that warns, and that is an error</summary>
		[Range(0, 10, 0.1)]
		public float ACBWarnTolerance { get => Positive(GetF(SH.ACBWarnTolerance), 0.5f); set => Set(SH.ACBWarnTolerance, value); }
		[Range(0, 10, 0.1)]
		public float ACBErrorTolerance { get => Positive(GetF(SH.ACBErrorTolerance), 1f); set => Set(SH.ACBErrorTolerance, value); }

		/// <summary>The shortest flange (mm) the angle sensors measure with two and with three sensors</summary>
		[Length, Range(0, 200, 1)]
		public float ACB2SensorLength { get => Positive(GetF(SH.ACB2SensorLength), 15f); set => Set(SH.ACB2SensorLength, value); }
		[Length, Range(0, 200, 1)]
		public float ACB3SensorLength { get => Positive(GetF(SH.ACB3SensorLength), 25f); set => Set(SH.ACB3SensorLength, value); }

		/// <summary>What the brake has: a robot cell, angle control (lasers, classic or wireless sensors), a light guard,
		/// clamps to place on the beam, bending aids (their kinds, left to right), the backgauge system (Combi unless set)</summary>
		public bool HasRobot { get => GetB(SH.HasRobot); set => Set(SH.HasRobot, value); }
		public bool HasACBLaser { get => GetB(SH.HasACBLaser); set => Set(SH.HasACBLaser, value); }
		public bool HasACBClassic { get => GetB(SH.HasACBClassic); set => Set(SH.HasACBClassic, value); }
		public bool HasACBWireless { get => GetB(SH.HasACBWireless); set => Set(SH.HasACBWireless, value); }
		public bool HasBendGuard { get => GetB(SH.HasBendGuard); set => Set(SH.HasBendGuard, value); }
		[Range(0, 20, 1)]
		public int ClampCount { get => Get<int>(SH.ClampCount); set => Set(SH.ClampCount, value); }
		public BendAidDef.EKind[] BendAids { get => Get<BendAidDef.EKind[]>(SH.BendAids) ?? []; set => Set(SH.BendAids, value); }
		public BendMachine.EBGSystem BGSystem
		{
			get => GetSource(SH.BGSystem) == null ? BendMachine.EBGSystem.Combi : Get<BendMachine.EBGSystem>(SH.BGSystem);
			set => Set(SH.BGSystem, value);
		}

		/// <summary>The CNC values of a bend at this site: its safety method, first backgauge move and decompression as set
		/// here (or inherited), the rest the standard cycle</summary>
		[Skip]
		public BendOpSettings OpDefault => new(Site);

		static float Positive(float v, float def) => v > 0 ? v : def;
	}
}
