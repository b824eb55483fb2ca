namespace Flux
{
	/// <summary>How a bend's angle is controlled: off, by the standard table, measured by the lasers, springback measured,
	/// a reference bend, a pre-bend, by dimension.</summary>
	public enum EACBMode { Off, Std, Laser, Springback, Reference, Pre, Dim }

	/// <summary>The angle-measuring system of the tools: none, low sensors, sensor disks, Tasc, the Tasc 6000's sensor channels.</summary>
	public enum EACBSystem { Off, Low, Disk, Tasc, Tasc6000 }

	/// <summary>A laser of the angle control, or where it goes when it leaves the bend.</summary>
	public enum ELCBWhich { Front, Back, FrontTandem, BackTandem, ExtractFront, ExtractBack, ExtractGap, RetractFront, RetractBack, SwitchFront,
		/// <summary>Set only: the front laser to the place (read back as ExtractFront), the back one retracting there</summary>
		SwitchFront_RetractBack,
		/// <summary>Set only: the gap (tandem) laser to the place (read back as ExtractGap), the back one switching there</summary>
		ExtractGap_SwitchBack }

	/// <summary>The phases the lasers take positions for: before the bend, each measure (1, 2), before measuring, standby.</summary>
	public enum ELCBPhase : byte { Prebend = 0, Measure = 1, Measure01 = Measure, Measure2 = 2, PreMeasure = 3, Standby = 4 }

	/// <summary>Laser positions' coordinates: Intern from the op's mapping point along the part, Machine from it along the
	/// table, Extern along the table from its centre (the panel's NC X less the centre).</summary>
	public static class LCBPos
	{
		public enum ECoord { Intern, Machine, Extern }
	}

	/// <summary>The angle control (ACB) of a bend: its mode and system, and where the front and back lasers stand
	/// along the table in each phase. Positions are kept from the op's mapping point; by default each laser measures a
	/// quarter of the bend's span in from its end, at least the machine's edge margin from the end and on the table.</summary>
	public partial class ACBSettings
	{
		public ACBSettings(BendOp op) => Op = op;

		/// <summary>The lasers as the older dragger names them</summary>
		public enum ELasers { Front, Back, Both, FrontLaser, RearLaser, FrontX, BackX,
			/// <summary>Both lasers, each at its own place (FrontX, BackX) / both at one place (PositionX)</summary>
			Front_Back, Back_Front }
		public enum EPrepStrategy { User, MeasurePosition, FixedPosition }
		public enum EPrepSchedule { SteeringAngle, Standstill, OnMove, BeforeBearing }
		public enum ERmvStrategy { Auto, UserPos }

		public BendOp		Op				{ get; }
		public EACBMode		Mode			{ get; set; } = EACBMode.Off;
		public EACBSystem	System			{ get; set; } = EACBSystem.Off;
		public EPrepStrategy PrepStrategy	{ get; set; }
		public EPrepSchedule PrepSchedule	{ get; set; }
		public ERmvStrategy	RmvStrategy		{ get; set; }

		/// <summary>Why a mode cannot be used (BendOp.BadACModes): the brake has no angle control, the flange is shorter
		/// than the sensors need, no earlier bend of the same angle to refer to</summary>
		public const int ReasonNoACB = 9631, ReasonFlangeShort = 9632, ReasonNoReference = 9633;	// text entries

		/// <summary>The earlier bend (index in the ops) whose measured springback a Reference bend takes (-1: none)</summary>
		public int			RefBend			{ get; set; } = -1;

		/// <summary>The springback (degrees) the bend is over-bent by: the computed one until set</summary>
		public float		SpringbackD
		{
			get => mSpringbackD ?? (float)(Op.Springback * 180 / Math.PI);
			set => mSpringbackD = value;
		}
		float? mSpringbackD;

		/// <summary>The Tasc 6000's sensor channels the bend measures with (null on other systems): until set, the angle-sensor
		/// pieces of the setup's mounts numbered from 1 left to right, those under the bend's spans</summary>
		public int[]		Channels
		{
			get
			{
				if (mChannels != null || System != EACBSystem.Tasc6000 || Op.Setup == null) return mChannels;
				var list = new List<int>();
				int ch = 0;
				foreach (var m in Op.Setup.Mounts.OrderBy(a => a.XSpan.Min))
				{
					double x = m.XSpan.Min;
					foreach (var p in m.Pieces)
					{
						double x0 = x, x1 = x += p.Length;
						if (p.Kind != BTool.EPiece.ACB) continue;
						ch++;
						if (Op.XSpans.Any(s => s.Min + Op.MappingX < x1 && s.Max + Op.MappingX > x0)) list.Add(ch);
					}
				}
				return [.. list];
			}
			set => mChannels = value;
		}
		int[] mChannels;

		/// <summary>The lasers measure this bend</summary>
		public bool IsLaserActive => Mode == EACBMode.Laser && Op.Tech.BMachine?.HasACBLaser == true;

		/// <summary>Is the laser out of this bend's way (not used)?</summary>
		public bool IsParked(ELCBWhich which)
			=> !IsLaserActive || which is ELCBWhich.FrontTandem or ELCBWhich.BackTandem && Op.Tech.BMachine?.IsTandem != true
			   || which > ELCBWhich.BackTandem;

		readonly Dictionary<(ELCBPhase, ELCBWhich), double> mPos = [];

		/// <summary>The laser a name places: the front one (extracted, retracted, switched: the panel's FrontX), the back one</summary>
		static ELCBWhich Laser(ELCBWhich w) => w is ELCBWhich.ExtractFront or ELCBWhich.RetractFront or ELCBWhich.SwitchFront ? ELCBWhich.Front
											 : w is ELCBWhich.ExtractBack or ELCBWhich.RetractBack ? ELCBWhich.Back : w;

		/// <summary>The laser's default place (from the mapping point): a quarter of the span in from its end (front the
		/// left end, back the right), at least the edge margin in, within the table</summary>
		public double DefaultPosition(ELCBWhich which)
		{
			var (a0, a1) = Op.XFullSpan;
			var bm = Op.Tech.BMachine;
			double margin = bm?.ACBLaser.EdgeMargin ?? 0, q = (a1 - a0) / 4;
			bool left = which is ELCBWhich.Front or ELCBWhich.FrontTandem;
			double x = left ? a0 + Math.Max(q, margin) : a1 - Math.Max(q, margin);
			if ((a1 - a0) < 2 * margin) x = (a0 + a1) / 2;
			if (bm != null) x = Math.Clamp(x, -bm.TableLength / 2 - Op.MappingX, bm.TableLength / 2 - Op.MappingX);
			return x;
		}

		/// <summary>The laser's place in the phase along the table (from the table's centre; a NaN place: the default)</summary>
		public double GetPosition(ELCBPhase phase, ELCBWhich which)
			=> Op.MappingX + (mPos.TryGetValue((phase, Laser(which)), out var x) && !double.IsNaN(x) ? x : DefaultPosition(Laser(which)));

		/// <summary>Sets the laser's place in the phase: x in the coordinates given</summary>
		public void SetPosition(ELCBPhase phase, ELCBWhich which, double x, LCBPos.ECoord coord)
		{
			x = coord == LCBPos.ECoord.Extern ? x - Op.MappingX : x;
			ELCBWhich[] set = which switch {
				ELCBWhich.SwitchFront_RetractBack	=> [ELCBWhich.ExtractFront, ELCBWhich.SwitchFront, ELCBWhich.RetractBack],
				ELCBWhich.ExtractGap_SwitchBack		=> [ELCBWhich.ExtractGap, ELCBWhich.ExtractBack],
				_									=> [which] };
			foreach (var w in set) mPos[(phase, Laser(w))] = x;
			Op.Tech.CodeDirty = true;
			Op.Tech.Redraw();									// the scene's lasers moved (typed in the panel, dragged)
		}

		/// <summary>The older dragger's access: measure n, the front laser or the back one</summary>
		public double GetPosition(int measure, bool front) => GetPosition((ELCBPhase)measure, front ? ELCBWhich.Front : ELCBWhich.Back);

		/// <summary>The older dragger's access: x along the table (from its centre)</summary>
		public void SetPosition(int measure, ELasers which, double x)
		{
			bool front = which is ELasers.Front or ELasers.FrontLaser or ELasers.FrontX;
			SetPosition((ELCBPhase)measure, front ? ELCBWhich.Front : ELCBWhich.Back, x - Op.MappingX, LCBPos.ECoord.Machine);
		}
	}

	public partial class BendOp
	{
		/// <summary>The bend's angle control</summary>
		public ACBSettings ACB { get => mACB ??= new ACBSettings(this); set => mACB = value; }
		ACBSettings mACB;
	}
}
