namespace Flux
{
	/// <summary>What the angle-control panel (ACBSettingsGlob) edits and shows: the number of laser measures and which
	/// lasers, the traced length, the lasers used on a tandem brake, the prepared-only lasers, the sweep drawn.</summary>
	public partial class ACBSettings
	{
		/// <summary>How many times the lasers measure along the bend (1 to the machine's most)</summary>
		public int Measurements
		{
			get => Math.Clamp(mMeasurements, 1, Math.Max(Op.Tech.BMachine?.ACBLaser.MaxMeasures ?? 1, 1));
			set { mMeasurements = value; Op.Tech.CodeDirty = true; }
		}
		int mMeasurements = 1;

		/// <summary>The lasers that measure, and how they are placed</summary>
		public ELasers Lasers { get; set; } = ELasers.Front_Back;

		/// <summary>Measure at the faster speed (TouchPoint controls)</summary>
		public bool ACBSpeed { get; set; }

		/// <summary>The measure shown (1-based; the lasers drawn at its places)</summary>
		public int ShownMeasure { get; private set; } = 1;

		/// <summary>The length of the bend the lasers measure over in measure n (1-based; -1: the shortest of all the
		/// measures): between the front and back lasers where both measure, else the part of the bend within the
		/// edge margin of the one laser's place, clipped to the bend's span</summary>
		public double GetTraceLength(int n)
		{
			if (n < 1) return Enumerable.Range(1, Measurements).Select(GetTraceLength).Min();
			var span = Op.XFullSpan.Translated(Op.MappingX);
			var phase = (ELCBPhase)Math.Clamp(n, 1, 2);
			double margin = Op.Tech.BMachine?.ACBLaser.EdgeMargin ?? 20;
			double f = GetPosition(phase, ELCBWhich.Front), b = GetPosition(phase, ELCBWhich.Back);
			double lo, hi;
			if (Lasers is ELasers.Front_Back or ELasers.Both) (lo, hi) = (Math.Min(f, b), Math.Max(f, b));
			else
			{	double x = Lasers is ELasers.Back or ELasers.BackX or ELasers.RearLaser ? b : f;
				(lo, hi) = (x - margin, x + margin);
			}
			lo = Math.Max(lo, span.Min);
			hi = Math.Min(hi, span.Max);
			return Math.Round(Math.Max(hi - lo, 0), 1);
		}

		/// <summary>Shows measure n (1-based): the bend simulated to where the lasers measure (late in the stroke)</summary>
		public void GotoLaserMeasure(int n)
		{
			ShownMeasure = Math.Clamp(n, 1, Measurements);
			Op.Tech.SimulateTo(Op, EBPhase.Bend, 0.9);
			Op.Tech.Redraw();
		}

		/// <summary>The lasers are only positioned (prepared), not measuring: the brake has lasers, the bend's angle is
		/// controlled otherwise (springback or reference)</summary>
		public bool IsOnlyPrepPossible => Op.Tech.BMachine?.HasACBLaser == true && Mode is EACBMode.Springback or EACBMode.Reference;

		/// <summary>On a tandem brake: the left machine's laser measures (the bend reaches the left half of the table)</summary>
		public bool IsLeftLaserUsed => IsLaserActive && Op.MappingX + Op.XFullSpan.Min < 0;
		/// <summary>On a tandem brake: the right machine's laser measures (the bend reaches the right half)</summary>
		public bool IsRightLaserUsed => IsLaserActive && Op.MappingX + Op.XFullSpan.Max > 0;

		/// <summary>The triangle a laser sweeps in measure n: from the laser (at its place along the table, at the front
		/// or back of the laser's room, mid height, over the die as the scene draws it) to the bend line, over the trace
		/// length around its place</summary>
		public Point3[] GetSweepTriangle(int n, ELCBWhich which)
		{
			var lcb = Op.Tech.BMachine.ACBLaser;
			bool front = which is ELCBWhich.Front or ELCBWhich.FrontTandem or ELCBWhich.ExtractFront or ELCBWhich.RetractFront or ELCBWhich.SwitchFront;
			double x = GetPosition((ELCBPhase)Math.Clamp(n, 1, 2), front ? ELCBWhich.Front : ELCBWhich.Back);
			var b = lcb.Bound;
			double y = front ? b.YMin : b.YMax, zd = Op.DieHeight, z = zd + (b.ZMin + b.ZMax) / 2, h = Math.Max(GetTraceLength(n), 1) / 2;
			return [new(x, y, z), new(x - h, 0, zd), new(x + h, 0, zd)];
		}
	}
}
