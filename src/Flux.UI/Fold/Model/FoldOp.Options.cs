namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>Why a fold is not made here</summary>
		public enum ESkipReason { None, SkippedByUser, PostBend, AutoSidePreBend, DifferentAngle, DifferentRadius }

		/// <summary>Why the fold is skipped (None if it is made)</summary>
		public ESkipReason SkipReason
		{
			get => !IsSkipped ? ESkipReason.None : Flex.IsPostBent && PreBend == null ? ESkipReason.PostBend
				 : mSkipReason == ESkipReason.None ? ESkipReason.SkippedByUser : mSkipReason;
			set => mSkipReason = value;
		}
		ESkipReason mSkipReason;

		/// <summary>A skipped fold that cannot be made here: a post-bend, or bends of different angle or radius grouped in one fold</summary>
		public bool CantUnskip => SkipReason is ESkipReason.PostBend or ESkipReason.DifferentAngle or ESkipReason.DifferentRadius;

		/// <summary>The bend lies out on a flange of another bend of the side (not on the base's edge)</summary>
		public bool IsSideBranch => Depth > 0;

		/// <summary>The flat distance from the bend before it on the flange (0 for a bend on the base's edge)</summary>
		public double DistToPrevBend
		{
			get
			{
				var t = Flex.Leeward;
				while (t != null && t is not E3Flex) t = t.Leeward;
				if (t is not E3Flex prev) return 0;
				var tail = prev.GetTailCS();
				return Math.Abs((Flex.Socket.Org - tail.Org).Dot(tail.VecY));
			}
		}

		/// <summary>The bend line's id in the drawing</summary>
		public int UID => Flex.BendlineUID;

		/// <summary>How far (Y, mm) the part is pushed in from the side's first fold to this one</summary>
		public double DYPushIn => Section.Ops.FirstOrDefault(a => !a.IsSkipped) is { } first && first != this ? HubAt0.Org.Y - first.HubAt0.Org.Y : 0;

		/// <summary>The user set the air gap (it is not the blade's)</summary>
		public bool HasCustomAirGap => mAirGap != null;

		/// <summary>The flat length of the bend's arc (what the bumps of a radius bend share)</summary>
		public double FlatWidth => Flex.FlatLength;

		/// <summary>How many bumps make a radius bend: as set, else one per bump step of the settings along the arc</summary>
		public int BumpStepCount
		{
			get => mBumps ?? Math.Max(1, (int) Math.Ceiling(FlatWidth / Tech.Settings.FoldBumpStep - 1e-6));
			set { mBumps = Math.Max(1, value); BladeChanged(); }
		}
		int? mBumps;

		/// <summary>The blade's pressure: low (false), normal (true) or the machine's default (null)</summary>
		public bool? PressureMultiplier { get => mPressure; set { mPressure = value; BladeChanged(); } }
		bool? mPressure;

		/// <summary>A fold with a set air gap is made in two strokes</summary>
		public bool UseTwoStrokesForAirGap { get => mTwoStrokes; set { mTwoStrokes = value; BladeChanged(); } }
		bool mTwoStrokes;

		/// <summary>A radius bend folding down is bumped by the ENW tool (one made for negative bends)</summary>
		public bool ENWDownRadius { get => mENWDown; set { mENWDown = value; BladeChanged(); } }
		bool mENWDown;

		/// <summary>The fold made before this one on its side (null for the first)</summary>
		public FoldOp PrevOp => Section.Ops.TakeWhile(a => a != this).LastOrDefault();

		/// <summary>Is the fold asked to be skipped? (taken when the tooling is made again: FoldTech.Retool)</summary>
		public bool Skipped { get => mSkipped; set => mSkipped = value; }

		/// <summary>The fold's bends grouped by angle and radius: each group could be a fold of its own</summary>
		public List<List<E3Flex>> UngroupSets
			=> Flexes.Select(a => a.Flex).GroupBy(a => (Math.Round(a.Spine.Angle * 180 / Math.PI, 1), Math.Round(a.Radius, 2), a.IsUp))
					 .Select(g => g.ToList()).ToList();

		/// <summary>Makes each group of bends a fold of its own (the first stays this fold), right after this one</summary>
		public void Ungroup(List<List<E3Flex>> groups)
		{
			if (groups.Count < 2) return;
			int at = Section.Ops.IndexOf(this);
			var made = new List<FoldOp>();
			foreach (var g in groups.Skip(1))
			{
				var op = new FoldOp(Tech, Section, g[0]);
				op.Flexes.AddRange(g.Skip(1).Select(a => new FoldFlex(a)));
				made.Add(op);
			}
			Flexes.RemoveAll(a => groups.Skip(1).Any(g => g.Contains(a.Flex)));
			Section.Ops.InsertRange(at + 1, made);
			Tech.Rebuild();
		}

		/// <summary>Makes the folds of this side part of the side before (folded the same way, without a turn between)</summary>
		public void MergeWithPreviousSide()
		{
			int i = Tech.Sections.IndexOf(Section);
			if (i < 1) return;
			var prev = Tech.Sections[i - 1];
			prev.Ops.AddRange(Section.Ops);
			foreach (var op in Section.Ops) op.Section = prev;
			Tech.Sections.RemoveAt(i);
			Tech.Rebuild();
		}

		/// <summary>Makes this fold and those after it on its side a side of their own, folded after it</summary>
		public void SplitSideHere()
		{
			var s = Section;
			int at = s.Ops.IndexOf(this);
			if (at < 1) return;
			var side = new FoldSection(Tech, s.Name + "." + (Tech.Sections.Count(a => a.Name.StartsWith(s.Name + ".")) + 2), s.Theta, s.A, s.B) { Flipped = s.Flipped };
			side.Ops.AddRange(s.Ops.Skip(at));
			s.Ops.RemoveRange(at, s.Ops.Count - at);
			side.Ops.ForEach(a => a.Section = side);
			Tech.Sections.Insert(Tech.Sections.IndexOf(s) + 1, side);
			Tech.Rebuild();
		}

		/// <summary>Can the ACB sensors measure the fold, and how</summary>
		public FACBMeasure ACB => new(this);

		/// <summary>The fold's angle is measured by the ACB sensors (only where they can)</summary>
		public bool UsesACB
		{
			get => mUsesACB && ACB.Problem is FACBMeasure.EProblem.Measure or FACBMeasure.EProblem.Fallback;
			set { mUsesACB = value; BladeChanged(); }
		}
		bool mUsesACB;

		/// <summary>A hem: the flange folded back flat on the sheet</summary>
		public bool IsHem => Math.Abs(Flex.Spine.Angle) > Math.PI - 1e-3;

		/// <summary>The hem is closed by the heel of the ENW tool (no jaw height to set)</summary>
		public bool SpecialHeelHem => IsHem && Tech.ENWTool is { HeelHeight: > 0 };

		public FHemData HemData => new(this);

		/// <summary>The jaw's height while closing the hem: as set, else the hem as bent</summary>
		public double CustomJawZHem
		{
			get => mJawZHem ?? HemData.JawZHemRange.Max;
			set { var r = HemData.JawZHemRange; mJawZHem = Math.Clamp(value, r.Min, r.Max); BladeChanged(); }
		}
		double? mJawZHem;

		/// <summary>The part as posed at the frame shown (if it is in this fold, else with the fold done), each piece's
		/// meshes on the machine as a collider, for looking into a crash</summary>
		public IEnumerable<Collider> GetEntireCrashStage()
		{
			var f = Tech.SimFrame;
			var pose = GetPoseSheet(f.Stage == this && f.Step != null ? f.Step.FoldLie(f.Lie) : 1);
			foreach (var e in pose.Entities)
				foreach (var m in e.EnumMeshes())
				{
					var c = new Mesh3();
					c.Pts.AddRange(m.Pts);
					c.Tris.AddRange(m.Tris);
					c.Xform(pose[e].XfmToMC);
					yield return new Collider(c);
				}
		}
	}
}
