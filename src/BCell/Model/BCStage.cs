using System.Collections.Immutable;

namespace Flux
{
	/// <summary>A stage of the robot cell (pickup, regrip, deposit): its base phases, each with the robot pose it
	/// ends in (PoseFor), and the user's waypoints, which replace a phase's pose or add steps after it. The steps are
	/// rebuilt when an input changes (IDirty). Its checks: the robot reaching every pose within its axis limits, and
	/// what the stage itself checks.</summary>
	public abstract partial class BCStage : IBSimStage
	{
		protected BCStage(BCellTech cell) => Cell = cell;

		public BCellTech	Cell	{ get; }
		public BendTech		Tech	=> Cell.Tech;
		public ISimRoot		Root	=> Cell.Tech;
		public abstract string NavTag { get; }
		/// <summary>Unique id of the stage in its cell (kept in saved code)</summary>
		public int			UID		{ get; set; } = sNextUID++;
		static int sNextUID = 1;

		/// <summary>The phases the stage plays, in order</summary>
		protected abstract IEnumerable<EBPhase> BasePhases { get; }
		/// <summary>The robot's pose at the end of a base phase, found from the pose before it (the IK anchor)</summary>
		protected abstract BRobotPose PoseFor(EBPhase phase, BRobotPose before);
		/// <summary>The stage's own checks</summary>
		protected virtual EBCStatus Check() => 0;

		/// <summary>Which side of the part the jaw gripper's sled takes (left or right)</summary>
		public bool SledLeft	{ get => mSled < 0; set { mSled = value ? -1 : mSled < 0 ? 0 : mSled; IDirty(EBInput.Placement); } }
		public bool SledRight	{ get => mSled > 0; set { mSled = value ? 1 : mSled > 0 ? 0 : mSled; IDirty(EBInput.Placement); } }
		int mSled;

		/// <summary>The user's waypoints no longer fitted and were dropped when the stage was rebuilt</summary>
		public bool WaypointsReset { get; private set; }

		public BWaypoints Waypoints { get; } = [];

		public ImmutableArray<ISimStep> ISteps => [.. Steps];
		public IReadOnlyList<IBSimStep> Steps
		{
			get
			{
				if (mSteps != null && !Equals(mBuiltFor, BuiltFor)) IDirty(EBInput.Placement);
				return mSteps ??= Build();
			}
		}
		List<IBSimStep> mSteps;
		/// <summary>What the steps were built for beyond the inputs that report IDirty (the deposit: the part's place on
		/// the stack); steps built for another are built anew</summary>
		protected virtual object BuiltFor => null;
		object mBuiltFor;

		/// <summary>The pose the stage starts from: the end of the stage before, else the robot's home</summary>
		public BRobotPose StartPose
		{
			get
			{
				var stages = Tech.IStages;
				int i = stages.IndexOf(this);
				for (int k = i - 1; k >= 0; k--)
					if (stages[k] is IBSimStage s && s.Steps.Count > 0 && s.Steps[^1].RobotPose(1) is { } p) return p;
				return Cell.HomePose;
			}
		}

		List<IBSimStep> Build()
		{
			mBuiltFor = BuiltFor;
			var steps = new List<IBSimStep>();
			var pose = StartPose;
			var bases = BasePhases.ToList();
			// drop the waypoints of phases the stage no longer has
			var stale = Waypoints.Values.Where(a => !bases.Contains(a.Anchor)).Select(a => a.Phase).ToList();
			WaypointsReset |= stale.Count > 0;
			stale.ForEach(a => Waypoints.Remove(a));
			foreach (var phase in Waypoints.Order(bases))
			{
				var target = Waypoints.TryGetValue(phase, out var w) ? w.ToPose() : PoseFor(phase, pose);
				target.GripperArgs = [SledShift()];
				target.Grip = ((IBSimStage)this).GetGripSource(phase);
				target.Hold = target.Grip?.GripperHoldXfm;
				steps.Add(new BCStep(this, phase, target, pose));
				pose = target;
			}
			return steps;
		}

		/// <summary>The gripper setting a hold uses: the gripper's own until another is chosen, and again the gripper's
		/// own once the gripper is swapped for another (a setting of another gripper is dropped)</summary>
		protected BGripConfig GripperConfig(ref BGripConfig config)
		{
			var g = Cell.Gripper as BCupGrip;
			if (config == null || config is BCupGripConfig { Gripper: { } of } && of != g || config.GripperName is { } n && n != g?.Name)
				config = g?.DefaultConfig;
			return config;
		}

		public void IDirty(EBInput what)
		{
			mSteps = null;
			Cell.Tech.CodeDirty = true;
		}
		public void Dirty() => IDirty(EBInput.All);
		/// <summary>A bend input changed: a new pickup pose moves the placements, anything else rebuilds all</summary>
		public void Dirty(EBDirty what) => IDirty(what == EBDirty.PickupPose ? EBInput.Placement : EBInput.All);

		#region Checks
		public EBStatus State => 0;
		public EBStatus RawState => 0;
		public EBCStatus CRawState => Check() | IBSimStage.PoseChecks(Steps);
		public EBCStatus CState => CRawState & ~mMasked;
		public void MaskErrors(bool mask) => mMasked = mask ? mMasked | (CRawState & EBCStatus.Errors) : 0;
		EBCStatus mMasked;
		#endregion

		#region ISimStage
		public IEnumerable<ISimCell> Cells
		{
			get
			{
				yield return new StatusCell(this, ESRow.Robot, EBCStatus.Unreachable | EBCStatus.IKBroken | EBCStatus.RobotStroke | EBCStatus.Waypoint);
				yield return new StatusCell(this, ESRow.Overtravel, EBCStatus.Overtravel | EBCStatus.NearLimit);
				yield return new StatusCell(this, ESRow.Gripper, EBCStatus.NoGripper | EBCStatus.NoGrip | EBCStatus.GripperPart | EBCStatus.Payload | EBCStatus.Cups | EBCStatus.Leaky);
			}
		}
		public string LeftIcon => null;
		public string RightIcon => null;
		public object Section => null;
		public object Tooltip => NavTag;
		public void OnClick() => BHub.Selection = this;

		sealed class StatusCell(BCStage stage, ESRow row, EBCStatus bits) : ISimCell
		{
			public ESRow Name => row;
			public int Severity { get { var s = stage.CState & bits; return (s & EBCStatus.Errors) != 0 ? 2 : s != 0 ? 1 : 0; } }
			public string Icon => Severity == 0 ? null : "Warning";
			public object Tooltip => BCellUtil.RenderErrorTip(0, stage.CState & bits, true);
			public void OnClick() => BHub.Selection = stage;
		}
		#endregion

		public override string ToString() => NavTag;
	}
}
