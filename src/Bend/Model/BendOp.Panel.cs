namespace Flux
{
	/// <summary>What the bend's panel (BendOpGlob) shows and edits: its neighbours among the stages, its kind, bumping,
	/// deduction source, suggested tools, comments and the robot's grip.</summary>
	public partial class BendOp
	{
		/// <summary>A number naming the bend in the program and its files</summary>
		public int UID => mUID == 0 ? mUID = ++sLastUID : mUID;
		int mUID;
		static int sLastUID;

		/// <summary>The first bend made</summary>
		public bool IsFirstOp => Tech.ValidOps.FirstOrDefault() == this;

		/// <summary>The stage before (after) this one in the simulation (null at the ends)</summary>
		public IBSimStage PrevStage => StageAt(-1);
		public IBSimStage NextStage => StageAt(1);
		IBSimStage StageAt(int delta)
		{
			var stages = Tech.Stages;
			int i = Array.IndexOf(stages, this) + delta;
			return i >= 0 && i < stages.Length && i - delta >= 0 ? stages[i] : null;
		}

		/// <summary>Is the model's entity n (Tech.Ents) a face the bend turns the sheet from (a face the bend hangs from)?</summary>
		public bool IsGround(int n) => n >= 0 && n < Tech.Ents.Length && Flexes.Any(f => f.Leeward == Tech.Ents[n]);

		public bool IsCoining => Kind == EBendKind.Coin;
		public bool IsFlatBend => Kind == EBendKind.Flat;
		/// <summary>Made by a forming tool (the tool gives the shape: no angle or radius to dial)</summary>
		public bool IsFormBend => Kind is EBendKind.Cyl or EBendKind.CylCageless;
		/// <summary>The pre-bend stroke of a hem</summary>
		public bool IsFlatPreBend => PrebendOf != null;

		/// <summary>The hem this pre-bend prepares (null for other bends)</summary>
		public BendOp PostBend => PrebendOf;
		/// <summary>The pre-bend stroke of this hem (null if none)</summary>
		public BendOp Prebend => Tech.Ops.FirstOrDefault(a => a.PrebendOf == this);

		#region Bumping
		/// <summary>Bump bending: the radius is made by BumpSteps small strokes along the arc (for radii the tools cannot make)</summary>
		public bool IsBumping
		{
			get => mBumping;
			set
			{
				mBumping = value;
				if (value && BumpSteps < 3)
					BumpSteps = Math.Clamp((int)Math.Ceiling(Math.Abs(Angle) * (Radius + Thickness / 2) / (2 * Thickness)), 3, 99);
				Dirty(EBDirty.Op);
			}
		}
		bool mBumping;

		/// <summary>The bumping was set by hand (automatic tooling keeps it)</summary>
		public bool IsBumpingLocked { get; set; }

		/// <summary>The number of strokes of a bump bend</summary>
		public int BumpSteps { get; set; }
		#endregion

		/// <summary>The inside radius the bend gets in air bending: the punch's tip radius, or the die's natural radius
		/// (V/6.4, about 0.16 V) where that is larger</summary>
		public double ActualRadius
		{
			get
			{
				if (UsedDie == null) return Radius;
				double natural = UsedDie.VWidth * 0.16;
				return Math.Max(natural, UsedPunch?.Radius ?? 0);
			}
		}

		/// <summary>The deduction is from a DIN 6935 table (set by the bend calculation)</summary>
		public bool DINDeduction => Tech.BMachine?.Settings.BendCalc == Sheaf.EBendCalc.DIN;
		/// <summary>The deduction was typed in by the user for this bend (not from the bend calculation)</summary>
		public bool CustomDeduction { get; set; }

		public string Comments { get; set; } = "";

		/// <summary>Tool names suggested for the bend (from the drawing's bend lines)</summary>
		public string SuggestedDie => Lines.Select(l => l.DieName).FirstOrDefault(a => !string.IsNullOrWhiteSpace(a)) ?? "";
		public string SuggestedPunch => Lines.Select(l => l.PunchName).FirstOrDefault(a => !string.IsNullOrWhiteSpace(a)) ?? "";

		/// <summary>The punch and die prefer another station (they are not the best for the bend): 1, else 0</summary>
		public int PenaltyPunchDieStatus => (State & (EBStatus.PunchSpan | EBStatus.DieSpan | EBStatus.FlangeShort)) != 0 ? 1 : 0;

		/// <summary>The tools hit the part in this bend (the checks found a tool crash)</summary>
		public bool ErrToolingCrash => (State & (EBStatus.PunchSpan | EBStatus.DieSpan | EBStatus.Table)) != 0;

		/// <summary>The flip was chosen by hand (automatic tooling keeps it)</summary>
		public bool FlipLocked { get; set; }

		/// <summary>The pre-bend was chosen by hand</summary>
		public bool IsPrebendLocked { get; set; }

		/// <summary>Grouped as a Z-bend by the user</summary>
		public bool IsZBendTagged { get; set; }

		/// <summary>The pre-bend angle of the hem's lines (radians)</summary>
		public double PrebendAngle
		{
			get => (PrebendOf ?? this).Lines[0].PrebendAngle;
			set
			{
				foreach (var l in (PrebendOf ?? this).Lines) l.PrebendAngle = value;
				Dirty(EBDirty.Op);
			}
		}

		/// <summary>The steps of the stage (recomputed after Dirty(TransitionSpeeds))</summary>
		public System.Collections.Immutable.ImmutableArray<ISimStep> Steps => ISteps;

		/// <summary>The spans of the bend lines, one per piece, left to right</summary>
		public DRange[] UnmergedXSpans => XSpans.Select(a => new DRange(a.Min, a.Max)).ToArray();

		/// <summary>How far the part may slide along the table from where it lies (the bend stays inside the table and
		/// over its tools' station)</summary>
		public DRange DragStroke
		{
			get
			{
				var span = XFullSpan.Translated(MappingX);
				double half = (Tech.BMachine?.TableLength ?? 3100) / 2;
				var station = PunchMounts.Concat(DieMounts).Select(a => a.XSpan).ToList();
				double lo = station.Count == 0 ? -half : Math.Max(-half, station.Max(a => a.Min));
				double hi = station.Count == 0 ? half : Math.Min(half, station.Min(a => a.Max));
				if (span.Length > hi - lo) return new DRange(Math.Min(0, lo - span.Min), Math.Max(0, hi - span.Max));
				return new DRange(lo - span.Min, hi - span.Max);
			}
		}

		/// <summary>Could the two bends be made in one stroke as a Z-bend: parallel lines, bent opposite ways, spans
		/// overlapping, close enough (under ten thicknesses) for an offset tool</summary>
		public bool MakesZBendWith(BendOp other)
		{
			if (other == null || other == this || IsZBend || other.IsZBend) return false;
			if (Math.Abs(Dir.Dot(other.Dir)) < 0.999 || Math.Sign(Angle) == Math.Sign(other.Angle)) return false;
			var normal = new Vector2(-Dir.Y, Dir.X);
			double gap = Math.Abs((other.Lines[0].Pts[0] - Lines[0].Pts[0]).Dot(normal));
			var a = XFullSpan.Translated(MappingX); var b = other.XFullSpan.Translated(other.MappingX);
			return gap > 1e-6 && gap < 10 * Thickness && a.Overlaps(b);
		}

		#region Robot grip
		/// <summary>The plane of the model the gripper holds in this bend: its grip source's (null: none)</summary>
		public E3Plane GripperPlane => ((IBSimStage)this).GetGripSource(EBPhase.None)?.GripperPlane;
		/// <summary>Where the gripper holds the part (in the part's frame): its grip source's, turned half a turn about
		/// its Z when GripperSTurn (without a cell its own)</summary>
		public Matrix3 GripperHoldXfm { get => ((IBSimStage)this).GetGripSource(EBPhase.None)?.GripperHoldXfm is { } h ? (mGripperSTurn ? Matrix3.Rotation(EAxis.Z, Math.PI) * h : h) : mHold; set => mHold = value; }
		Matrix3 mHold = Matrix3.Identity;
		/// <summary>The gripper's axes for this bend</summary>
		public double[] GripperArgs { get; set; } = [];
		/// <summary>The gripper holds the part from its other (white) face in this bend</summary>
		public bool NeedsFlipGrip => IsFlipped;
		#endregion
	}
}
