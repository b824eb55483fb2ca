using System.Collections.Immutable;

namespace Flux
{
	/// <summary>The bending simulation: stages, the frame, poses at a frame, selection, sequencing and its rules.</summary>
	public partial class BendTech
	{
		/// <summary>The stages in order (the ops, with the robot cell's stages around them)</summary>
		public IBSimStage[] Stages => Cell is { } cell ? [.. cell.Arrange(Ops)] : [.. Ops];
		/// <summary>The stages as the simulation shows them (kept while they stay the same stages)</summary>
		public ImmutableArray<ISimStage> IStages
			=> mStages is { } s && s.SequenceEqual(Stages) ? s : (mStages = [.. Stages]).Value;
		ImmutableArray<ISimStage>? mStages;

		/// <summary>The frame shown; setting it poses the machine (SimMechanism) and fires SimFrame (and SimStage when
		/// it comes to another stage)</summary>
		public SFrame Frame
		{
			get => mFrame;
			set
			{
				int n = IStages.Length;
				if (n == 0) return;
				var old = SimStage;
				int stage = Math.Clamp(value.Stage, 0, n - 1);
				int step = Math.Clamp(value.Step, 0, IStages[stage].ISteps.Length - 1);
				mFrame = new SFrame(stage, step, Math.Clamp(value.Lie, 0, 1));
				var pose = PoseAt(mFrame);
				if (SimMechanism is { } mech)
				{
					foreach (var m in mech.EnumTree)
						if (m.Name == BendMachine.RamName) m.JValue = pose.Opening;
						else if (m.Name == BendMachine.BGName) m.JValue = pose.BGX;
						else if (m.SelectionProxy is BGSelectProxy bg && SimOp is { } op && bg.NBG < op.Gauges.Length)
						{	var v = op.Gauges[bg.NBG].Vec;			// the finger at its place, its depth from the backgauge's
							m.Xfm = Matrix3.Translation(new Vector3(op.MappingX + v.X, v.Y - op.Gauges[0].Vec.Y, op.DieHeight + v.Z));
						}
				}
				PFire(EProp.SimFrame);
				if (SimStage != old) PFire(EProp.SimStage);
			}
		}
		SFrame mFrame;

		public IBSimStage	SimStage	=> IStages.Length == 0 ? null : (IBSimStage)IStages[Math.Clamp(mFrame.Stage, 0, IStages.Length - 1)];
		public IBSimStep	SimStep		=> SimStage?.ISteps[Math.Clamp(mFrame.Step, 0, SimStage.ISteps.Length - 1)] as IBSimStep;

		/// <summary>Goes to the step of the current stage with the phase; false if it has none</summary>
		public bool SimulateTo(EBPhase phase, double lie = 0) => SimulateTo(SimStage, phase, lie);

		/// <summary>Goes to the step of the stage with the phase; false if the stage is not here or has no such step</summary>
		public bool SimulateTo(IBSimStage stage, EBPhase phase, double lie = 0)
		{
			var f = new SFrame(stage, phase, lie);
			if (f.Stage < 0 || f.Step < 0) return false;
			Frame = f;
			return true;
		}

		/// <summary>The pose at a frame: each op's angle, the ram's opening above the die (mm) and the backgauge depth</summary>
		public readonly record struct Pose(double[] Angles, double Opening, double BGX);

		/// <summary>The pose at a frame: ops before the stage are bent, ops after it flat; the stage's own op moves with its
		/// steps: the backgauge travels from the last gauge position, the ram comes down through the stroke to the angle
		/// plus springback, then opens and the sheet springs back to the angle</summary>
		public Pose PoseAt(SFrame f)
		{
			var angles = new double[Ops.Count];
			int n = IStages.Take(Math.Max(f.Stage, 0)).OfType<BendOp>().Count();	// the ops before the stage
			for (int i = 0; i < Ops.Count && i < n; i++)
				angles[i] = Ops[i].IsSkipped ? 0 : Ops[i].Angle;
			if (f.Stage >= 0 && f.Stage < IStages.Length && IStages[f.Stage] is not BendOp)	// a cell stage: the brake as the next bend begins, or as the last ended
				return IStages.Skip(f.Stage).OfType<BendOp>().FirstOrDefault() is { } next ? PoseAt(new SFrame(next))
					 : Ops.LastOrDefault() is { } last ? PoseAt(new SFrame(last, last.ISteps.Length - 1, 1)) : new(angles, 0, 0);
			if (f.Stage < 0 || f.Stage >= IStages.Length || IStages[f.Stage] is not BendOp op) return new(angles, BMachine?.OpenHeight ?? 0, 0);
			var step = (IBSimStep)op.ISteps[Math.Max(f.Step, 0)];
			var phase = step.Phase;
			double open = op.OpenStroke, touch = Thickness;
			double bgFrom = Ops.Take(n).LastOrDefault(a => a.Gauges.Length > 0)?.Gauges[0].X ?? 0;
			double bgTo = op.Gauges.FirstOrDefault()?.X ?? bgFrom;
			double lie = f.Lie;
			return phase switch {
				EBPhase.BGMotion	=> new(angles, open, bgFrom + (bgTo - bgFrom) * lie),
				EBPhase.ThickSideIn	=> new(angles, open + (touch - open) * lie, bgTo),
				EBPhase.Bend		=> new(Set(angles, n, step.TurnAngle(lie)), touch - op.StrokeDepth * lie, bgTo),
				_					=> new(Set(angles, n, step.TurnAngle(lie)), touch - op.StrokeDepth + (open - touch + op.StrokeDepth) * lie, bgTo) };

			static double[] Set(double[] a, int i, double v) { a[i] = v; return a; }
		}

		/// <summary>Moves to the stage delta before or after the current one</summary>
		public void GotoStage(int delta)
		{
			if (IStages.Length > 0)
				Frame = new SFrame(Math.Clamp(mFrame.Stage + delta, 0, IStages.Length - 1));
		}

		#region Selection
		public int[] SelStages
		{
			get => mSel.Where(a => a < IStages.Length).ToArray();
			set
			{
				mSel = value ?? [];
				if (mSel.Length == 1 && IStages.ElementAtOrDefault(mSel[0]) is BendOp op && PickManualSeq(op)) mSel = [IStages.IndexOf(op)];
				PFire(EProp.Selected);
			}
		}
		int[] mSel = [];

		/// <summary>The run of selected stages around the current one (just the current one if it is not selected);
		/// empty when there is nothing to reorder</summary>
		public int[] DragStages
		{
			get
			{
				int cur = mFrame.Stage;
				if (IStages.Length < 2) return [];
				var sel = SelStages.ToHashSet();
				if (!sel.Contains(cur)) return [cur];
				int a = cur, b = cur;
				while (sel.Contains(a - 1)) a--;
				while (sel.Contains(b + 1)) b++;
				return Enumerable.Range(a, b - a + 1).ToArray();
			}
		}
		#endregion

		#region Sequence
		/// <summary>Puts the ops in the given order (test: only says whether the order keeps the rules). Refused if it is
		/// not a reordering of the ops or breaks a rule (BreaksRule)</summary>
		public bool SetSequence(IList<ISimStage> order, bool test)
		{
			var ops = order.OfType<BendOp>().ToList();
			if (ops.Count != Ops.Count || ops.Distinct().Count() != Ops.Count || ops.Any(a => !Ops.Contains(a))) return false;
			if (ops.Any(a => BreaksRule(a, ops))) return false;
			if (!test) ApplySequence(ops);
			return true;
		}

		void ApplySequence(List<BendOp> ops)
		{
			Ops.Clear();
			Ops.AddRange(ops);
			mStages = null;
			CodeDirty = true;
			Validate();
			PFire(EProp.SimRebuild);
		}

		/// <summary>Does op, in the order given, break a sequencing rule? (1) a hem's pre-bend comes before its
		/// flattening; (2) a bend must not close a channel around the punch: bends made before it on both sides, parallel
		/// and bent its way, nearer than the punch's half width on either side</summary>
		public bool BreaksRule(BendOp op, IList<BendOp> order)
		{
			int at = order.IndexOf(op);
			if (op.PrebendOf != null && order.IndexOf(op.PrebendOf) < at) return true;
			if (op.Kind == EBendKind.Flat && order.Any(a => a.PrebendOf == op && order.IndexOf(a) > at)) return true;
			double half = (op.UsedPunch?.Width ?? 0) / 2;
			if (half <= 0) return false;
			var mid = op.Lines[0].Pts[0];
			var normal = new Vector2(-op.Dir.Y, op.Dir.X);
			var dists = order.Take(at).Where(a => !a.IsSkipped && Math.Abs(a.Dir.Dot(op.Dir)) > 0.999 && Math.Sign(a.Angle) == Math.Sign(op.Angle))
							 .Select(a => (a.Lines[0].Pts[0] - mid).Dot(normal)).ToList();
			double left = dists.Where(d => d > 1e-6).DefaultIfEmpty(double.MaxValue).Min();
			double right = -dists.Where(d => d < -1e-6).DefaultIfEmpty(-double.MaxValue).Max();
			return left < double.MaxValue && right < double.MaxValue && Math.Min(left, right) < half;
		}

		/// <summary>Manual sequencing: the bend picked (a stage selected alone) is the next one, placed after those picked
		/// before ("F…") or before them from the end ("B…"); when every bend is placed, sequencing ends. False, the pick
		/// dropped, when not sequencing, picked already, or the order breaks a rule</summary>
		public bool PickManualSeq(BendOp op)
		{
			if (mManualSeq.IsBlank() || mSeqPicks.Contains(op)) return false;
			mSeqPicks.Add(op);
			mManualSeq = $"{mManualSeq[0]}{mSeqPicks.Count}";
			if (!ApplyManualSeq())
			{	mSeqPicks.Remove(op);
				mManualSeq = $"{mManualSeq[0]}{mSeqPicks.Count}";
				return false;
			}
			IsSequenceLocked = true;
			Frame = new SFrame(op);
			ManualSeqStage = mSeqPicks.Count < Ops.Count ? mManualSeq : null;
			return true;
		}
		readonly List<BendOp> mSeqPicks = [];

		/// <summary>Puts the first n bends picked (n from ManualSeqStage) first in the order picked, or last with the first
		/// picked last; false if that order breaks a rule</summary>
		bool ApplyManualSeq()
		{
			if (mManualSeq.IsBlank() || !int.TryParse(mManualSeq[1..], out int n)) return true;
			mSeqPicks.RemoveAll(a => !Ops.Contains(a));
			if (n < mSeqPicks.Count) mSeqPicks.RemoveRange(n, mSeqPicks.Count - n);
			var rest = Ops.Except(mSeqPicks);
			List<ISimStage> order = mManualSeq[0] == 'B' ? [.. rest, .. Enumerable.Reverse(mSeqPicks)] : [.. mSeqPicks, .. rest];
			return order.SequenceEqual(Ops) || SetSequence(order, false);
		}

		/// <summary>Orders the ops: pre-bends first, then from the outside in (the bend farthest from the part's centre
		/// first), trying other orders when that one breaks a rule</summary>
		public void AutoSequence()
		{
			var pts = OutlinePts;
			var c = pts.Count == 0 ? new Point2(0, 0) : new Point2(pts.Average(a => a.X), pts.Average(a => a.Y));
			double far(BendOp op) { var l = op.Lines[0]; var n = new Vector2(-op.Dir.Y, op.Dir.X); return Math.Abs((c - l.Pts[0]).Dot(n)); }
			var order = Ops.OrderBy(a => a.PrebendOf == null ? 1 : 0).ThenByDescending(far).ToList();
			var valid = order.Count <= 7 ? Permutations(order).FirstOrDefault(p => !p.Any(a => BreaksRule(a, p))) : null;
			ApplySequence(valid ?? order);
		}

		static IEnumerable<List<BendOp>> Permutations(List<BendOp> items)
		{
			if (items.Count <= 1) { yield return [.. items]; yield break; }
			for (int i = 0; i < items.Count; i++)
				foreach (var rest in Permutations(items.Where((_, j) => j != i).ToList()))
					yield return [items[i], .. rest];
		}
		#endregion

		#region Group, pre-bends
		/// <summary>Can the ops be made in one stroke (collinear bend lines of the same angle and radius)?</summary>
		public bool CanGroup(IList<BendOp> ops)
			=> ops.Count > 1 && ops.All(a => a.PrebendOf == null && a.Kind == ops[0].Kind)
			   && ops.Skip(1).All(a => a.Lines.All(l => ops[0].Lines[0].CanGroupWith(l)));

		/// <summary>Merges the ops into the first of them (at its place in the sequence)</summary>
		public bool Group(IList<BendOp> ops)
		{
			if (!CanGroup(ops)) return false;
			var first = ops.OrderBy(a => a.SeqNo).First();
			foreach (var op in ops.Where(a => a != first))
			{	first.Lines.AddRange(op.Lines);
				Ops.Remove(op);
				Ops.RemoveAll(a => a.PrebendOf == op);
			}
			first.Prebend?.Lines.AddRange(first.Lines.Except(first.Prebend.Lines));	// one pre-bend stroke over the hem's lines
			Changed();
			return true;
		}

		/// <summary>Splits an op of several bend lines into one op per line, in a row at its place</summary>
		public List<BendOp> Ungroup(BendOp op)
		{
			if (op.Lines.Count < 2) return [];
			int at = Ops.IndexOf(op);
			var rest = op.Lines.Skip(1).ToList();
			op.Lines.RemoveRange(1, rest.Count);
			if (op.Kind == EBendKind.ZBend) op.Kind = EBendKind.Bend;
			var split = rest.Select(l => new BendOp(this, [l]) { Setup = op.Setup, NStation = op.NStation }).ToList();
			Ops.InsertRange(at + 1, split);
			Changed();
			return [op, .. split];
		}

		/// <summary>Adds the pre-bend stroke of a hem just before the first op (hems are pre-bent before the other bends)</summary>
		public List<BendOp> AddPreBend(BendOp hem)
		{
			if (hem.Kind != EBendKind.Flat || Ops.Any(a => a.PrebendOf == hem)) return Ops.Where(a => a.PrebendOf == hem).ToList();
			var pre = new BendOp(this, hem.Lines) { Kind = EBendKind.Bend, PrebendOf = hem, Setup = hem.Setup, NStation = hem.NStation };
			Ops.Insert(Math.Min(Ops.IndexOf(hem), Ops.Count), pre);
			Changed();
			return [pre];
		}

		/// <summary>Removes the hem's pre-bend strokes (given the hem or one of them); returns the hem</summary>
		public BendOp RemovePreBend(BendOp hem)
		{
			hem = hem.PrebendOf ?? hem;
			if (Ops.RemoveAll(a => a.PrebendOf == hem) > 0) Changed();
			return hem;
		}

		void Changed()
		{
			mStages = null;
			CodeDirty = true;
			Validate();
			PFire(EProp.SimRebuild);
		}
		#endregion
	}
}
