namespace Flux
{
	/// <summary>How a sheet follower comes back after the bend: Standard (down at BADownSpeed), Special (tilted by
	/// BATiltAngle at BATiltSpeed, with an extra decompression), Return (held at BAStaticAngle, then down at BAStaticSpeed).</summary>
	public enum EBAMethod { Standard, Special, Return }

	/// <summary>A bending aid of the brake: a table on the rail in front of the die that the sheet lies on. Bend: it
	/// moves along X (Stroke) and lifts (LiftStroke) to support the flat sheet; Follow: a sheet follower that tilts
	/// up with the flange as it bends, with its speeds and return methods. X values are from the table's centre, Z
	/// from the die top.</summary>
	public sealed class BendAidDef
	{
		public enum EKind { Bend, Follow }
		public EKind	Kind		{ get; set; } = EKind.Bend;
		/// <summary>Where the aid's reference may go along the table, and how far it lifts (0: flush with the die top)</summary>
		public DRange	Stroke		{ get; set; } = new(-1500, 1500);
		public DRange	LiftStroke	{ get; set; } = new(-100, 0);
		/// <summary>The aid's extent along X about its reference, and its table (X about the reference, Y depth in front of the die)</summary>
		public DRange	XExtent		{ get; set; } = new(-150, 150);
		public Bound2	Table		{ get; set; } = new(-150, -600, 150, -20);
		/// <summary>A follower's capabilities: tilt/return control, forward speed, a stop on return, its largest angle</summary>
		public bool		AdvancedControl			{ get; set; }
		public bool		CanChangeForwardSpeed	{ get; set; } = true;
		public bool		CanStopAtReturn			{ get; set; }
		public double	MaxAngle				{ get; set; } = 90;
	}

	/// <summary>Where a bend puts one bending aid: X its reference from the table's centre, Z its lift from the die
	/// top; Enabled if it supports the sheet in this bend.</summary>
	public sealed class BendAidPos
	{
		public bool		Enabled	{ get; set; }
		public double	X		{ get; set; }
		public double	Z		{ get; set; }
	}

	/// <summary>One bending aid at the simulated bend, as the view selects it.</summary>
	public sealed class BendAidProxy(BendTech tech, int index)
	{
		public BendTech	Tech	=> tech;
		public int		Index	=> index;
		BendAidDef		Def		=> tech.BMachine.BendAids[index];
		BendAidPos		Pos		=> tech.SimOp.BAPos[index];

		public DRange	Stroke		=> Def.Stroke;
		public DRange	LiftStroke	=> Def.LiftStroke;
		/// <summary>The aid's reference about the middle of the bend's span (X) and the middle of its table (Y)</summary>
		public Point2	Center		=> new(Pos.X - tech.SimOp.MappingX - tech.SimOp.XFullSpan.Mid, (Def.Table.YMin + Def.Table.YMax) / 2);
		public double	X			{ get => Pos.X; set { Pos.X = value; tech.CodeDirty = true; } }
		public double	Z			{ get => Pos.Z; set { Pos.Z = value; tech.CodeDirty = true; } }

		public override bool Equals(object obj) => obj is BendAidProxy p && p.Tech == tech && p.Index == index;
		public override int GetHashCode() => HashCode.Combine(tech, index);
	}

	/// <summary>Places a bend's aids under its sheet: the movable (Bend) aids share the bend's span evenly, each at the
	/// middle of its share within its stroke, flush with the die top; an aid whose table would stick out of the span
	/// is lowered and off. Followers stay where they are, on.</summary>
	public sealed class BAPlacer(BendOp op)
	{
		/// <summary>The heights an aid's lift sticks to when dragged: flush with the die top, the lowest</summary>
		public double[] ZLevels
		{
			get
			{
				var defs = op.Tech.BMachine.BendAids;
				return defs.SelectMany(d => new[] { 0.0, d.LiftStroke.Min }).Where(z => defs.Any(d => d.LiftStroke.Contains(z))).Distinct().ToArray();
			}
		}

		public void DoPlace()
		{
			var defs = op.Tech.BMachine.BendAids;
			var pos = op.BAPos;
			var movable = Enumerable.Range(0, defs.Length).Where(i => defs[i].Kind == BendAidDef.EKind.Bend).ToList();
			double min = op.MappingX + op.XFullSpan.Min, max = op.MappingX + op.XFullSpan.Max;
			double share = (max - min) / Math.Max(movable.Count, 1);
			for (int k = 0; k < movable.Count; k++) {
				int i = movable[k];
				var d = defs[i];
				double x = (min + share * (k + 0.5)).Clamp(d.Stroke);
				bool fits = x + d.XExtent.Min >= min - 1e-6 && x + d.XExtent.Max <= max + 1e-6;
				pos[i].X = x;
				pos[i].Enabled = fits;
				pos[i].Z = fits ? 0.0.Clamp(d.LiftStroke) : d.LiftStroke.Min;
			}
			foreach (int i in Enumerable.Range(0, defs.Length).Except(movable))
				pos[i].Enabled = true;
			op.Dirty(EBDirty.BendAid);
		}
	}

	public partial class BendMachine
	{
		/// <summary>The bending aids on the rail in front of the die (none: the brake has none): until set, one of each
		/// kind the settings list</summary>
		public BendAidDef[] BendAids
		{
			get => mBendAids ??= [.. Settings.BendAids.Select(a => new BendAidDef { Kind = a })];
			set => mBendAids = value;
		}
		BendAidDef[] mBendAids;
		public int		BACount		=> BendAids.Length;
		public bool		HasBendAids	=> BendAids.Length > 0;
	}

	public partial class BendOp
	{
		/// <summary>The bend's place for each of the brake's bending aids</summary>
		public BendAidPos[] BAPos
		{
			get
			{
				int n = Tech.BMachine?.BACount ?? 0;
				if (mBAPos == null || mBAPos.Length != n)
					mBAPos = n.Generate(_ => new BendAidPos()).ToArray();
				return mBAPos;
			}
		}
		BendAidPos[] mBAPos;

		public BAPlacer BAPlacer => new(this);
	}

	public partial class BendTech
	{
		/// <summary>Moves the simulation n bends on (back if negative), over skipped ops, keeping the step's phase</summary>
		public void NextStage(int n)
		{
			var op = SimOp;
			if (op == null || n == 0) return;
			var phase = SimStep?.Phase ?? EBPhase.Bend;
			int i = Ops.IndexOf(op), left = Math.Abs(n);
			for (int j = i + Math.Sign(n); j >= 0 && j < Ops.Count && left > 0; j += Math.Sign(n))
				if (!Ops[j].IsSkipped && --left == 0) i = j;
			if (Ops[i] != op) SimulateTo(Ops[i], phase);
		}
	}

	public sealed partial class BendOpSettings
	{
		/// <summary>The bending aids' method and speeds (mm/s, the follower's up and down), the follower's stop on return,
		/// tilt (degrees, speed), extra decompression (mm), static angle and speed</summary>
		public EBAMethod BAMethod		{ get; set; }
		public float	BAUpSpeed		{ get; set; } = 40;
		public float	BADownSpeed		{ get; set; } = 10;
		public float	SafetyStopAngle	{ get; set; }
		public float	BATiltAngle		{ get; set; }
		public float	BATiltSpeed		{ get; set; }
		public float	BADecompression	{ get; set; }
		public float	BAStaticAngle	{ get; set; }
		public float	BAStaticSpeed	{ get; set; }
	}

	/// <summary>Small helpers of the bending panels.</summary>
	public static class BendAidExtensions
	{
		/// <summary>a kept within the range</summary>
		public static double Clamp(this double a, DRange r) => a.Clamp(r.Min, r.Max);
		/// <summary>Shown at all (anything but Off)</summary>
		public static bool On(this EShading s) => s != EShading.Off;
	}
}
