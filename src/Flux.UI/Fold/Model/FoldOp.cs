using Flux.Internal;

namespace Flux
{
	/// <summary>A fold: one bend of the part made by the blade while the jaw holds the part at the bend line. Its steps
	/// by phase (jaw closes, pre-bend, bending, blade back, jaw opens), its checks and the pose of the part during it.</summary>
	public partial class FoldOp : FSimStage
	{
		internal FoldOp(FoldTech tech, FoldSection section, E3Flex flex) : base(tech)
		{
			Section = section;
			Flexes = [new FoldFlex(flex)];
		}

		public FoldSection Section { get; internal set; }
		public override FoldOp Op => this;

		/// <summary>The bends the fold makes (the first one leads)</summary>
		public List<FoldFlex> Flexes { get; }
		public E3Flex Flex => Flexes[0].Flex;

		/// <summary>The place of the fold in the sequence, from 0</summary>
		public int SeqNo => Tech.Ops.IndexOf(this);

		/// <summary>The bend angle (radians, as the panels read it): positive folds up, negative down (as the part lies
		/// on the machine)</summary>
		public double Angle => Flex.Spine.Angle * (IsDownFold ? -1 : 1);

		/// <summary>Does the blade fold the flange down (the bend turns away from the side the part lies with up)?</summary>
		public bool IsDownFold => Flex.IsUp == Section.Flipped;

		public double Radius => Flex.Radius;

		/// <summary>A large radius made by bumping (the radius well above the sheet thickness)</summary>
		public bool IsRadiusBend => Flex.Radius > 4 * Flex.Thickness + 1e-9;

		/// <summary>The bend was started before loading and is finished here, or is pre-bent by this fold and
		/// finished by its PostBend</summary>
		public bool IsPreBend => Flex.IsPreBent || PostBend != null;

		/// <summary>The fold finishes a bend pre-bent earlier on its side (its PreBend), or the bend is left to be made
		/// after the panel bender (on a press brake)</summary>
		public bool IsPostBend => PreBend != null || Flex.IsPostBent;

		/// <summary>The fold is not made here (a bend left for the press brake always; others when the user says so)</summary>
		public bool IsSkipped
		{
			get => mSkipped || (Flex.IsPostBent && PreBend == null);
			set { if (mSkipped != value) { mSkipped = value; Tech.Rebuild(); } }
		}
		bool mSkipped;

		/// <summary>The share of the angle made by the first stroke when the fold is made in two (0: one stroke)</summary>
		public double PreBendShare => Flexes[0].PhaseSplits is { Length: > 0 } s ? Math.Clamp(s[0], 0, 1) : IsPreBend ? 0.5 : 0;

		/// <summary>Length of the bend</summary>
		public double Length => Flex.Length;

		/// <summary>How far the flange reaches beyond the bend</summary>
		public double FlangeHeight => Flex.FlangeHeights[1];

		/// <summary>How deep the bend line lies behind the side's edge (0 for a bend on the base plane)</summary>
		public int Depth
		{
			get
			{
				int n = 0;
				for (var t = Flex.Leeward; t != null && t != Tech.Model.Baseplane; t = t.Leeward)
					if (t is E3Flex) n++;
				return n;
			}
		}

		public override string NavTag => (SeqNo + 1).ToString();
		public override string RightIcon => IsDownFold ? "down" : "up";
		public override object Tooltip => $"{Section.Name}: {Angle.R2D():0.#}° R{Radius:0.##} L{Length:0.#}";

		protected override IEnumerable<FoldStep> MakeSteps()
		{
			// the jaw is made up, the blade turns by the angle (three times over for a bumped radius) and goes half way back
			if (UsesManualSteps)
			{
				foreach (var st in MakeManualSteps()) yield return st;
				yield break;
			}
			double deg = Math.Abs(Angle.R2D());
			yield return new FoldStep(this, EFPhase.Assemble);
			if (IsSectionStart || this == Section.Ops[0] || this == Section.Ops[^1])   // also where the gripper panel shows it (FoldGripperGlob)
				yield return new FoldStep(this, EFPhase.GripperDescend);
			yield return new FoldStep(this, EFPhase.Closed);
			if (UsesZBWTool)
				yield return new FoldStep(this, EFPhase.StartZBWEngage);
			if (PreBendShare > 0 && PreBend == null)
				yield return new FoldStep(this, EFPhase.PreBend, deg * PreBendShare, "Degree");
			if (PostBend == null)
				yield return new FoldStep(this, EFPhase.Bending, deg * (1 - PreBendShare) * (IsRadiusBend ? 3 : 1), "Degree");
			yield return new FoldStep(this, EFPhase.OpenBend, deg / 2, "Degree");
			if (UsesZBWTool)
				yield return new FoldStep(this, EFPhase.StartZBWRelease);
			yield return new FoldStep(this, EFPhase.Release);
		}

		/// <summary>The part posed with this fold made to the share lie (0 flat, 1 done), the folds before it done and
		/// the later ones flat, placed on the machine with this fold's bend line on the blade line</summary>
		public FPoseSheet GetPoseSheet(double lie) => Tech.Pose(this, lie);

		/// <summary>The part at the start of the fold</summary>
		public FPoseSheet ZeroPoseSheet => GetPoseSheet(0);

		/// <summary>Runs the checks of the fold: too long for the machine, flange too high for the blade, no tool
		/// composition for the side, the blade crashing into the part, an ENW tool rated below the blade's force, the
		/// gripper out of reach</summary>
		internal void Check()
		{
			var s = EFStatus.None;
			var mc = Tech.FMachine;
			if (Length > mc.TableLength + 1e-6) s |= EFStatus.TooLong;
			if (FlangeHeight > mc.Settings.FoldMaxHeight + 1e-6) s |= EFStatus.OvertravelZ;
			if (!Tech.HasENWComposition(Section)) s |= EFStatus.NoTool;
			if (HitsBlade()) s |= EFStatus.Collision;
			if (UsesENWTool && Tech.ENWTool is { } t && t.Tonnage < LinearForce) s |= EFStatus.Force;
			if (Tech.DoesGripperOvertravel(this[EFPhase.Closed], 0, out _, out _, out _)) s |= EFStatus.GripperOvertravel;
			RawState = s;
		}

		/// <summary>Does the blade, rising in front of the bend line along the table, meet a piece standing out of the
		/// table's plane that the fold does not carry (a flange folded before)? (Beyond a bend zone's own reach.)</summary>
		bool HitsBlade()
		{
			var carried = new HashSet<Entity3>();
			void Carry(E3Thick e) { if (carried.Add(e)) foreach (var w in e.Windward) Carry(w); }
			Carry(Flex);
			var pose = GetPoseSheet(0);
			double front = Flex.Radius + 2 * Flex.Thickness;
			return pose.Entities.Where(e => !carried.Contains(e))
					   .Any(e => e.EnumMeshes().SelectMany(m => m.Pts).Select(p => p * pose[e].XfmToMC).Any(p => p.Y > front && Math.Abs(p.Z) > front));
		}
	}
}
