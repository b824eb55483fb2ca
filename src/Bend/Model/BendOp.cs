using System.Collections.Immutable;

namespace Flux
{
	/// <summary>One stroke of the press brake: the bend lines of the part it bends at once (collinear, same angle and
	/// radius), its angle, radius, deduction, springback and force, its spans along the table, the tools and station
	/// that make it, and the backgauge positions; a stage of the simulation (BGMotion, ThickSideIn, Bend, Release).</summary>
	public partial class BendOp : IBSimStage
	{
		public BendOp(BendTech tech, IEnumerable<E2Bendline> lines)
		{
			Tech	= tech;
			Lines	= lines.ToList();
			// Lines must hold at least one line. Kind and all the per-stroke values are read from
			// the first line only.
			var l	= Lines[0];
			Kind	= l.IsFlatBend ? EBendKind.Flat : l.IsCoining ? EBendKind.Coin : EBendKind.Bend;
		}

		public BendTech		Tech	{ get; }
		public BendTech		Owner	=> Tech;
		public List<E2Bendline> Lines { get; }
		public EBendKind	Kind	{ get; set; }

		/// <summary>Set on the pre-bend stroke of a hem: the hem's flattening op (it must come after this one)</summary>
		public BendOp		PrebendOf { get; set; }

		/// <summary>0-based place in the sequence</summary>
		public int			SeqNo	=> Tech.Ops.IndexOf(this);
		public bool			IsSkipped { get; set; }

		/// <summary>The bend angle this stroke makes (radians, signed: positive bends up in the flat's frame); a pre-bend
		/// makes its hem's pre-bend angle, a flattening closes the hem fully</summary>
		public double Angle => PrebendOf != null ? PrebendOf.Lines[0].PrebendAngle
							 : Kind == EBendKind.Flat ? Math.PI * Math.Sign(Lines[0].PrebendAngle) : Lines[0].Angle;
		/// <summary>
		/// A 90° bend gives 90°. A flattened hem (π) gives 0.
		/// </summary>
		public double IntAngle	=> Math.PI - Math.Abs(Angle);
		public double Radius	=> Lines[0].Radius;
		public double Thickness	=> Lines[0].Thickness;
		public double KFactor	=> Lines[0].KFactor;
		public double Deduction	=> BendRule.Deduction(Angle, Radius, Thickness, KFactor);
		public double FlatWidth	=> BendRule.Allowance(Angle, Radius, Thickness, KFactor);
		public bool	  IsHem		=> Kind == EBendKind.Flat;

		/// <summary>The bend angle (radians, signed as Angle) the stroke starts from and ends at (a step's TurnAngle
		/// goes past the end by the springback before the release)</summary>
		public double StartTurnAngle => 0;
		public double EndTurnAngle	 => Angle;

		/// <summary>The pieces of the part posed with the ops before this one made, this one made to the share fr of its
		/// angle, the rest flat; XfmToMC places them on the brake</summary>
		public FPoseSheet GetPoseSheet(double fr) => Tech.PoseSheet(this, fr);

		/// <summary>The over-bend (radians) that springs back to Angle on release: the loaded radius Ri follows from the
		/// final radius Rf by Ri/Rf = 4x³ - 3x + 1, x = Ri Y / (E t); the angles scale as (R + t/2)</summary>
		public double Springback
		{
			get
			{
				if (Kind is EBendKind.Flat or EBendKind.Coin) return 0;		// closed or coined bends do not spring back
				var (_, y, e) = BendTech.Strength(Tech.MatlName);
				double t = Thickness, rf = Math.Max(Radius, 1e-3), ri = rf;
				// This is a fixed-point iteration, started at rf and run for 50 passes with no
				// convergence test.
				for (int i = 0; i < 50; i++)
				{	double x = ri * y / (e * t);
					ri = rf * (4 * x * x * x - 3 * x + 1);
				}
				// For example, rf 2, t 2 and ri 1.8 give 3/2.8 - 1 ≈ 0.071, so a 90° bend is
				// over-bent by about 6.4°, with the sign of Angle.
				return Math.Abs(Angle) * ((rf + t / 2) / (ri + t / 2) - 1) * Math.Sign(Angle);
			}
		}

		/// <summary>The force of the stroke (kN): air bending 1.42 Rm t² L / V (mm, MPa), five times that to coin</summary>
		public double BendingForce
		{
			get
			{
				double v = UsedDie?.VWidth ?? 0;
				// Written as !(v > 0), this also catches a NaN V width.
				if (!(v > 0)) return 0;
				var (rm, _, _) = BendTech.Strength(Tech.MatlName);
				// MPa·mm²·mm/mm gives N, and /1000 gives kN. For example, Rm 400, t 2, L 1000 and
				// V 16 give 142 kN.
				double f = 1.42 * rm * Thickness * Thickness * BendLength / v / 1000;
				return Kind == EBendKind.Coin ? 5 * f : f;
			}
		}

		/// <summary>The summed length of the bend lines</summary>
		public double BendLength => XSpans.Sum(a => a.Max - a.Min);

		#region Placement along the table
		/// <summary>Unit direction of the bend line in the flat</summary>
		public Vector2 Dir { get { var l = Lines[0]; return (l.Pts[^1] - l.Pts[0]).Normalized(); } }

		/// <summary>Where a flat point comes to lie along the table, from the mapping point (the part's middle; turned round,
		/// about the middle of the bend's span, which stands on its tools where it stood)</summary>
		public double ToTableX(Point2 p)
		{
			var o = Lines[0].Pts[0];
			double d(Point2 q) => (q - o).Dot(Dir);
			var pts = Tech.OutlinePts;
			double mid = pts.Count == 0 ? 0 : (pts.Min(d) + pts.Max(d)) / 2;
			// The part's middle is mirrored about the middle of the bend's span. With a span of
			// 100..300 and a middle at 150, it becomes 250.
			if (TurnedRound && Pieces.SelectMany(a => new[] { d(a.A), d(a.B) }).ToList() is var ds) mid = ds.Min() + ds.Max() - mid;
			var f = Tech.Model?.Flexes.FirstOrDefault(a => a.BendlineUID == Lines[0].UID);	// the part stands with its flex along the table (Placement)
			// The sign flips when the flex's X runs against Dir, and flips back when the part is
			// turned round.
			return f?.Leeward is E3Plane lee && (f.Socket * lee.InvXfm).VecX is var v && v.X * Dir.X + v.Y * Dir.Y < 0 != TurnedRound ? mid - d(p) : d(p) - mid;
		}

		/// <summary>Where the middle of the part's extent along the bend comes to lie along the table (0: the table's centre)</summary>
		public double MappingX { get; private set; }

		/// <summary>The op's reference on the brake: MappingX along the table, on the die centre line, at the die top</summary>
		public Point3 MappingPt => new(MappingX, 0, DieHeight);

		/// <summary>Shifts the part along the table (the gauges are placed anew with it)</summary>
		public void SetMappingX(double x)
		{
			MappingX = x;
			Dirty(EBDirty.Mapping);
		}

		/// <summary>The height of the die's top over the beam</summary>
		public double DieHeight => DieMounts.Select(a => a.Tool.Height).DefaultIfEmpty(0).Max();

		/// <summary>The pieces of the bend lines along the table (left, right, from the mapping point), left to right</summary>
		public List<(double Min, double Max)> XSpans
			=> Pieces.Select(a => (ToTableX(a.A), ToTableX(a.B)))
					.Select(a => (Math.Min(a.Item1, a.Item2), Math.Max(a.Item1, a.Item2))).OrderBy(a => a.Item1).ToList();

		/// <summary>The pieces of the bend lines on the part (OnPart)</summary>
		IEnumerable<(Point2 A, Point2 B)> Pieces => Lines.SelectMany(l => Enumerable.Range(0, l.Pts.Length / 2).SelectMany(i => OnPart(l.Pts[2 * i], l.Pts[2 * i + 1])));

		/// <summary>The pieces of a bend line's stretch a-b on the part: between its crossings with the part's outline and holes, on
		/// its material (a notch or a hole across the line parts it; a stretch wholly off the part is kept whole)</summary>
		List<(Point2 A, Point2 B)> OnPart(Point2 a, Point2 b)
		{
			// Sorting by area puts the outline first and the holes after it.
			var shape = Tech.Dwg?.E2PlinesStd.Select(e => e.Pline).Where(e => e.IsClosed).OrderByDescending(e => e.Area).ToArray() ?? [];	// outline, holes
			var ts = shape.SelectMany(e => e.GetIntersections(a, b, false)).Select(x => (x.Item1 - a).Dot(b - a) / (b - a).Dot(b - a)).Concat([0, 1]).Order().ToList();
			// Each sub-stretch is tested at its midpoint against outline and holes. Slivers
			// shorter than 1e-9 in t are dropped.
			var pieces = ts.Zip(ts.Skip(1)).Where(t => t.Second - t.First > 1e-9 && E3Plane.Holds(shape, a + (b - a) * ((t.First + t.Second) / 2)))
						   .Select(t => (a + (b - a) * t.First, a + (b - a) * t.Second)).ToList();
			return pieces.Count > 0 ? pieces : [(a, b)];
		}

		/// <summary>The middle of the first bend line's longest piece on the part (where its flanges are measured)</summary>
		Point2 MidOnPart { get { var l = Lines[0]; var (a, b) = OnPart(l.Pts[0], l.Pts[1]).MaxBy(p => p.A.DistTo(p.B)); return a + (b - a) * 0.5; } }

		/// <summary>Where n fingers stand along the table: at a quarter and three quarters of the bend's span (one at its middle; or at rs),
		/// each off the part moved to the nearest piece on it (inset inside its end: at the end the cut's side meets the line)</summary>
		internal double[] FingerXs(int n, double inset = 0, double[] rs = null)
		{
			var (a0, a1) = XFullSpan;
			// Only one or two positions are ever made, even for n > 2. A span of 0..1000 gives 250
			// and 750, or 500 for a single finger.
			rs ??= n < 2 ? [(a0 + a1) / 2] : [a0 + (a1 - a0) / 4, a0 + 3 * (a1 - a0) / 4];
			// The inset never pushes past a piece's middle. On a 10 mm piece with a 20 mm inset,
			// the finger goes to its middle. The piece nearest to r wins.
			return [.. rs.Select(r => XSpans.Select(s => Math.Clamp(r, Math.Min(s.Min + inset, (s.Min + s.Max) / 2), Math.Max(s.Max - inset, (s.Min + s.Max) / 2))).MinBy(x => Math.Abs(x - r)))];
		}

		/// <summary>FingerXs with the part standing for its gauge on side (turned round for it or not, TurnedRound)</summary>
		internal double[] FingerXs(int n, int side) { int s = GaugeSide; GaugeSide = side; var xs = FingerXs(n); GaugeSide = s; return xs; }

		/// <summary>The point of the first bend line in the flat that comes to lie at x along the table (ToTableX turned back)</summary>
		Point2 AtTableX(double x) { var o = Lines[0].Pts[0]; double x0 = ToTableX(o); return o + Dir * ((x - x0) * (ToTableX(o + Dir) - x0)); }

		/// <summary>From the left end of the first span to the right end of the last</summary>
		public DRange XFullSpan { get { var s = XSpans; return new(s[0].Min, s.Max(a => a.Max)); } }
		#endregion

		#region Tools
		public BendSetup	Setup	{ get; set; }

		/// <summary>The station (index in Setup.StationGroups) the bend is made in</summary>
		public int			NStation { get; set; }

		/// <summary>
		/// An unset or out-of-range station gives no mounts, so Validate reports NoPunch and NoDie.
		/// </summary>
		List<BendMount> Station => Setup == null || NStation < 0 || NStation >= Setup.StationGroups.Count ? [] : Setup.StationGroups[NStation];
		public BendMount[] PunchMounts => Station.Where(a => a.Tool is BPunch).ToArray();
		public BendMount[] DieMounts	  => Station.Where(a => a.Tool is BDie).ToArray();
		public BPunch		UsedPunch => PunchMounts.Select(a => a.Tool).OfType<BPunch>().FirstOrDefault();
		public BDie			UsedDie   => DieMounts.Select(a => a.Tool).OfType<BDie>().FirstOrDefault();

		/// <summary>Do the mounts of the kind leave some span of the bend uncovered?</summary>
		bool SpanOpen(IEnumerable<BendMount> mounts) => XSpans.Any(s => !mounts.Any(m => m.Covers(s.Min + MappingX, s.Max + MappingX)));
		public bool ErrPunchSpan => SpanOpen(PunchMounts);
		public bool ErrDieSpan	 => SpanOpen(DieMounts);

		/// <summary>Makes the bend with the setup: in station (or, with -1, the first station whose tools cover the bend)</summary>
		public void DoAssignSetup(BendSetup setup, int station = -1)
		{
			Setup = setup;
			NStation = station;
			if (setup != null && station < 0)
			{
				var groups = setup.StationGroups;
				// XSpans are measured from the mapping point and mounts in table X, hence the +
				// MappingX. Every span needs both a punch and a die covering it.
				NStation = groups.FindIndex(g => XSpans.All(s => g.Any(m => m.Tool is BPunch && m.Covers(s.Min + MappingX, s.Max + MappingX))
															  && g.Any(m => m.Tool is BDie && m.Covers(s.Min + MappingX, s.Max + MappingX))));
				// When no station covers the bend, station 0 is taken and Validate flags the span
				// errors.
				if (NStation < 0) NStation = 0;
			}
			Dirty(EBDirty.Op);
		}
		#endregion

		#region Backgauge
		/// <summary>The finger positions of this bend (at rest, against no surface: no edge to gauge against)</summary>
		public BGPos[] Gauges { get; private set; } = [];

		/// <summary>Side of the bend line the backgauge is on (+1 left of the line's direction, -1 right): the side that
		/// stands behind the die (Placement)</summary>
		public int GaugeSide { get; private set; } = 1;

		/// <summary>Side of the bend line its flex's windward piece lies on in the flat (as GaugeSide)</summary>
		int WindwardSide => Tech.Model?.Flexes.FirstOrDefault(a => a.BendlineUID == Lines[0].UID) is { Leeward: E3Plane lee } f
							&& (f.Socket * lee.InvXfm).VecY is var v && v.Y * Dir.X - v.X * Dir.Y < 0 ? -1 : 1;

		/// <summary>The sides the backgauge takes, the first preferred: the windward side (the base in front), the other
		/// first when the part is flipped</summary>
		internal int[] GaugeSides => IsFlipped ? [-WindwardSide, WindwardSide] : [WindwardSide, -WindwardSide];

		/// <summary>The part stands turned round on the brake (its flex's X against the table's) for its gauged side to stand
		/// behind the die: the leeward side of an up bend, the windward side of a down bend</summary>
		internal bool TurnedRound => Tech.Model?.Flexes.FirstOrDefault(a => a.BendlineUID == Lines[0].UID) is { } f && f.IsUp != (GaugeSide == WindwardSide);

		/// <summary>The gauge depth on a side: the flat distance from the bend line to the part's edge where the fingers stand
		/// (FingerXs, or xs along the table, each on the part as it stands for side; the deepest, their one depth), or,
		/// where a bend made before lies between, to that bend's outer face (its line's distance less half its flat width
		/// plus its setback)</summary>
		public double GaugeDepth(int side, IEnumerable<BendOp> before = null, double[] xs = null)
		{
			var l = Lines[0];
			var mid = MidOnPart;
			// FingerXs and TurnedRound read GaugeSide, so it is switched for the measurement and
			// restored afterwards.
			int s = GaugeSide; GaugeSide = side;							// as the part stands for side (TurnedRound)
			double depth = FingerXs(Tech.BMachine?.BGCount ?? 2, 1e-3, xs).Max(x => l.RayToOutline(AtTableX(x), l.Pts[0].AngleTo(l.Pts[^1]) + side * Math.PI / 2, true));
			GaugeSide = s;
			var normal = new Vector2(-Dir.Y, Dir.X) * side;
			foreach (var op in (before ?? Tech.Ops.Take(Math.Max(SeqNo, 0))).Where(a => a != this && !a.IsSkipped))
			{
				var ol = op.Lines[0];
				// Bends more than about 2.6° off parallel are skipped.
				if (Math.Abs(op.Dir.Dot(Dir)) < 0.999) continue;				// only parallel bends stop the gauge
				double d = (ol.Pts[0] - mid).Dot(normal);
				// Only bends on the gauged side (d > 0) and nearer than the edge found so far
				// shorten the depth.
				if (d > 1e-6 && d < depth)
					depth = d - op.FlatWidth / 2 + BendRule.Setback(op.Angle, op.Radius, op.Thickness);
			}
			return depth;
		}

		/// <summary>Places the fingers: on the first of GaugeSides the gauge reaches, two fingers at a quarter and
		/// three quarters of the bend's span (one at its middle for a single-finger backgauge), on the part (FingerXs)</summary>
		public void DoPositionGauges() => DoPositionGauges(null);

		/// <summary>Places the fingers against the edges left by the ops before (null: the ops ahead in the sequence)</summary>
		public void DoPositionGauges(IEnumerable<BendOp> before)
		{
			var bm = Tech.BMachine;
			double min = Math.Max(bm?.BGXMin ?? 0, BendCrasher.DieSafetyY(this)), max = bm?.BGXMax ?? double.MaxValue;
			// A depth of 99999 or more counts as no edge to gauge against.
			var sides = GaugeSides.Select(s => (Side: s, X: GaugeDepth(s, before))).Where(a => a.X < 99999).ToList();
			// The first side within the backgauge's reach is taken. Failing that, the first side
			// at all is taken, and Validate flags it as unreachable.
			var pick = sides.Where(a => a.X >= min && a.X <= max).Cast<(int Side, double X)?>().FirstOrDefault()
					?? sides.Cast<(int Side, double X)?>().FirstOrDefault();
			// When neither side has an edge, the fingers are put at rest.
			if (pick == null) { RestGauges(); return; }
			GaugeSide = pick.Value.Side;
			Gauges = FingerXs(bm?.BGCount ?? 2).Select((r, i) => new BGPos(this, i, new Vector3(r, pick.Value.X, 0))).ToArray();
		}

		/// <summary>Puts the fingers at rest: fully back, at their places, against no surface</summary>
		public void RestGauges()
		{
			var bm = Tech.BMachine;
			double back = bm?.BGXMax ?? 0;
			var (a0, a1) = XFullSpan;
			int n = Math.Max(bm?.BGCount ?? 2, 1);
			// The fingers stand at the centres of n equal slices of the span. With n = 2 over
			// 0..1000, they stand at 250 and 750.
			Gauges = Enumerable.Range(0, n).Select(i => new BGPos(this, i, new Vector3(a0 + (a1 - a0) * (2 * i + 1) / (2 * n), back, 0), -1)).ToArray();
			// Dirty(None) does not re-place the gauges, so calling it from the placement does not
			// recurse.
			Dirty(EBDirty.None);
		}

		/// <summary>Moves finger n to a point in NC coordinates (X from the table's left end)</summary>
		public void SetBGPos(int n, Point3 nc)
		{
			var bm = Tech.BMachine;
			// Subtracting the NC centre and the mapping point turns table coordinates from the
			// left end into a vector from the mapping point.
			Gauges[n].Set(nc - new Vector3(bm?.NCXCenter ?? 0, 0, 0) - MappingPt, double.NaN);
			if (bm?.BGYTogether == true)
				foreach (var g in Gauges.Where(a => a.NBG != n)) g.Set(new Vector3(g.Vec.X, Gauges[n].Vec.Y, g.Vec.Z), double.NaN, false);
			Dirty(EBDirty.None);
		}

		/// <summary>The room finger n may move in, from the mapping point</summary>
		public Bound3 GetBGStrokeV(int n) => Tech.BMachine.Gauges[n].Stroke + -(Vector3)MappingPt;

		/// <summary>The most retraction moves a finger of the bend makes</summary>
		public int BGTrajectorySteps => Gauges.Select(a => a.Steps).DefaultIfEmpty(0).Max();

		public string GetBGRetractStr(int nbg, int idx) => nbg < Gauges.Length ? Gauges[nbg].GetRetractStr(idx) : "";
		public bool SetBGRetractStr(int nbg, int idx, string s) => nbg < Gauges.Length && Gauges[nbg].SetRetractStr(idx, s);

		/// <summary>A finger cannot reach its place, or there is none to gauge against</summary>
		public bool ErrBGStroke	=> (State & EBStatus.BGUnreachable) != 0;
		public bool ErrBGMissing => (State & EBStatus.NoGauge) != 0;
		#endregion

		#region Status
		public EBStatus State { get; private set; }

		/// <summary>Recomputes the bend's checks</summary>
		public void Validate()
		{
			var s = EBStatus.None;
			var bm = Tech.BMachine;
			if (Setup == null) s |= EBStatus.NoSetup;
			if (!PunchMounts.Any()) s |= EBStatus.NoPunch;
			else if (ErrPunchSpan) s |= EBStatus.PunchSpan;
			if (!DieMounts.Any()) s |= EBStatus.NoDie;
			else if (ErrDieSpan) s |= EBStatus.DieSpan;
			var (a0, a1) = XFullSpan;
			// Both ends of the bend must lie within half the table length of its centre, with a
			// 1e-6 tolerance.
			if (bm != null && (a0 + MappingX < -bm.TableLength / 2 - 1e-6 || a1 + MappingX > bm.TableLength / 2 + 1e-6)) s |= EBStatus.Table;
			if (!Gauges.Any(a => a.IsEngaged)) s |= EBStatus.NoGauge;
			else if (bm != null && Gauges.Any(g => g.X < bm.BGXMin || g.X > bm.BGXMax)) s |= EBStatus.BGUnreachable;
			double force = BendingForce, limit = Math.Min(bm?.MaxForce ?? double.MaxValue,
				new[] { UsedPunch?.MaxLoad ?? 0, UsedDie?.MaxLoad ?? 0 }.Where(a => a > 0).Select(a => a * BendLength / 1000).DefaultIfEmpty(double.MaxValue).Min());
			if (force > limit) s |= EBStatus.Force;
			else if (force > 0.9 * limit) s |= EBStatus.ForceMargin;
			if (UsedDie != null)
			{
				var (tH, bH) = FlangeDepths;
				// The shorter flange must reach at least half the V width to rest on the die.
				if (Math.Min(tH, bH) < UsedDie.VWidth / 2) s |= EBStatus.FlangeShort;
			}
			if (Tech.BreaksRule(this, Tech.Ops)) s |= EBStatus.Sequence;
			State = s;
		}

		/// <summary>Marks the bend to be recomputed (status bits to redo, what changed)</summary>
		public void Dirty(EBStatus redo, EBDirty what = EBDirty.Op) => Dirty(what);
		public void Dirty(EBDirty what)
		{
			Tech.CodeDirty = true;
			// Only tool or mapping changes place the gauges anew. Other changes keep the user's
			// finger positions.
			if (what.HasFlag(EBDirty.Op) || what.HasFlag(EBDirty.Mapping)) DoPositionGauges();
			Validate();
			Tech.PFire(EProp.Validate);
		}
		#endregion

		#region Simulation stage
		public ISimRoot Root => Tech;

		/// <summary>A step of a bend: its phase and time</summary>
		public sealed class Step(BendOp op, EBPhase phase, double duration, EXferFn fn) : IBSimStep
		{
			public BendOp	Op			=> op;
			public EBPhase	Phase		=> phase;
			public double	Duration	=> duration;
			public EXferFn	XferFn		=> fn;
			public string	Describe(double lie) => $"{op.NavTag} {phase} {lie * 100:0}%";

			/// <summary>The angle the bend has turned to at lie: none before the bend, then to the angle plus
			/// springback, springing back to the angle on release</summary>
			public double TurnAngle(double lie)
			{
				double over = op.Angle + op.Springback;
				return phase switch {
					EBPhase.Bend	=> over * lie,
					EBPhase.Release	=> over + (op.Angle - over) * lie,
					_				=> op.StartTurnAngle };
			}

			/// <summary>How far the bend has gone at lie (0 flat, 1 bent), as the pose sheet takes it</summary>
			public double BendLie(double lie) => TurnAngle(lie).LieOn(op.StartTurnAngle, op.EndTurnAngle);

			/// <summary>The robot's pose at lie, holding the part through the bend (null without a robot)</summary>
			public BRobotPose RobotPose(double lie) => op.HeldPose(this, lie);
		}

		/// <summary>The steps: the backgauge moves (0.3 s + at 500 mm/s), the sheet is laid in, the ram bends (at 10 mm/s
		/// through the depth the angle needs in the die's V), the ram opens</summary>
		public ImmutableArray<ISimStep> ISteps
		{
			get
			{
				double prevX = Tech.Ops.Take(Math.Max(SeqNo, 0)).LastOrDefault(a => a.Gauges.Length > 0)?.Gauges[0].X ?? 0;
				// A finger move from 200 to 450 takes 0.3 + 250/500 = 0.8 s. Without gauges the
				// move is 0 and the step takes 0.3 s.
				double bg = 0.3 + Math.Abs((Gauges.FirstOrDefault()?.X ?? prevX) - prevX) / 500;
				return [ new Step(this, EBPhase.BGMotion, bg, EXferFn.Ease),
						 new Step(this, EBPhase.ThickSideIn, 1.0, EXferFn.Ease),
						 new Step(this, EBPhase.Bend, Math.Max(0.3, StrokeDepth / 10), EXferFn.Linear),
						 new Step(this, EBPhase.Release, 0.5, EXferFn.Decelerate) ];
			}
		}

		/// <summary>How deep the punch goes below the die's top to reach the loaded angle (air bending: V/2 tan of half
		/// the bend angle)</summary>
		public double StrokeDepth
		{
			get
			{
				// Without a die, a V of six times the thickness is assumed.
				double v = UsedDie?.VWidth ?? 6 * Thickness;
				// The angle is capped at 0.95π so that tan(a/2) stays finite. A V of 16 at 90°
				// gives 8 mm, so the bend step takes 0.8 s.
				double a = Math.Min(Math.Abs(Angle + Springback), Math.PI * 0.95);
				return Kind == EBendKind.Flat ? Thickness : v / 2 * Math.Tan(a / 2);
			}
		}

		public string NavTag => PrebendOf != null ? $"{SeqNo + 1}p" : $"{SeqNo + 1}";

		/// <summary>The status cells: tools, backgauge, force (and sequence)</summary>
		public IEnumerable<ISimCell> Cells
		{
			get
			{
				yield return new Cell(this, ESRow.Tools, EBStatus.NoPunch | EBStatus.NoDie | EBStatus.PunchSpan | EBStatus.DieSpan | EBStatus.NoSetup | EBStatus.Table | EBStatus.FlangeShort, 0);
				yield return new Cell(this, ESRow.Gauge, EBStatus.NoGauge | EBStatus.BGUnreachable, EBStatus.BGShort);
				yield return new Cell(this, ESRow.Force, EBStatus.Force, EBStatus.ForceMargin);
				yield return new Cell(this, ESRow.Collision, EBStatus.Sequence, EBStatus.DFE);
			}
		}

		sealed class Cell(BendOp op, ESRow row, EBStatus errors, EBStatus warnings) : ISimCell
		{
			public ESRow	Name		=> row;
			/// <summary>
			/// Errors rank above warnings. A cell with no error or warning bit set has severity 0.
			/// </summary>
			public int		Severity	=> (op.State & errors) != 0 ? 2 : (op.State & warnings) != 0 ? 1 : 0;
			public string	Icon		=> Severity switch { 2 => "error", 1 => "warning", _ => null };
			/// <summary>
			/// Every set flag that lies wholly within this cell's error and warning masks is
			/// listed.
			/// </summary>
			public object	Tooltip		=> string.Join("\n", Enum.GetValues<EBStatus>().Where(a => a != 0 && (a & (errors | warnings)) == a && op.State.HasFlag(a)));
			public void		OnClick()	=> BHub.Selection = op;
		}

		public string LeftIcon	=> PrebendOf != null ? "prebend" : null;
		public string RightIcon	=> Kind == EBendKind.Coin ? "coin" : null;
		public object Section	=> Setup;
		public object Tooltip	=> $"{NavTag}: {Angle * 180 / Math.PI:0.#}° R{Radius:0.##} {BendLength:0} mm";
		public void	  OnClick()	=> BHub.Selection = this;
		#endregion

		public override string ToString() => (string)Tooltip;
	}
}
