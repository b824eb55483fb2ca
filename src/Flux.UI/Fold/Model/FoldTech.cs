using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Flux.Internal;

namespace Flux
{
	/// <summary>The panel-bending technology of a part: its sides (sections) in the order they are folded, the folds
	/// of each side, and the stages the machine goes through (loading, the folds, the part's rotations between sides,
	/// unloading) with their checks. The simulation shows one frame of these stages.</summary>
	public partial class FoldTech : ISimRoot, ISheafSite, ISheafEditFilter
	{
		internal FoldTech(Part owner, FoldMachine mc)
		{
			Owner = owner;
			FMachine = mc;
			Centering = new FPartCentering(this);
			BuildSections();
			Rebuild();
		}

		public Part Owner { get; }
		public FoldMachine FMachine { get; }

		/// <summary>The part's sheet-metal model the folds are made on</summary>
		public Model3 Model => Owner.Model;

		/// <summary>The sides in the order they are folded</summary>
		public List<FoldSection> Sections { get; } = [];
		public List<FoldSection> UnskippedSections => Sections.Where(a => !a.IsSkipped).ToList();

		/// <summary>The folds in the order they are made</summary>
		public List<FoldOp> Ops { get; private set; } = [];

		/// <summary>The last fold that is made (null if all are skipped)</summary>
		public FoldOp LastValidOp => Ops.LastOrDefault(a => !a.IsSkipped);

		/// <summary>The stages of the simulation in order</summary>
		public FSimStage[] Stages { get; private set; } = [];
		/// <summary>The stages the Navigator lists: the stages with the skipped folds in their places (picked to be unskipped)</summary>
		public FSimStage[] NavStages { get; private set; } = [];
		public FLoadStage Loading { get; private set; }
		public FUnloadStage Unloading { get; private set; }
		public List<FRotateStage> Rotations { get; private set; } = [];

		/// <summary>Where the part is centred when loaded</summary>
		public FPartCentering Centering { get; }

		/// <summary>Does the machine turn the part itself?</summary>
		public bool Rotary => FMachine.HasRotor;

		/// <summary>Are angle-control sensors fitted to the blades?</summary>
		public bool ACBInstalled { get { var c = Settings.ZBWConfig; return c.ACBUInstalled || c.ACBLInstalled; } }

		public int ErrorCount => Stages.Count(a => a.State.E() != 0);
		public int WarningCount => Stages.Count(a => a.State.W() != 0);

		/// <summary>The box of the part on the machine at the start of its first fold (what the fold view frames), else as modelled</summary>
		public Bound3 Bound => Ops.FirstOrDefault()?.GetPoseSheet(0).Bound ?? Model?.Bound ?? Bound3.Empty;

		/// <summary>The view state the folding view left</summary>
		public AgentState AgentState { get; set; }

		/// <summary>True while the folding view shows this technology</summary>
		public bool Active { get; set; }

		/// <summary>The program written no longer matches the technology</summary>
		public bool CodeDirty
		{
			get => mCodeDirty;
			set { if (mCodeDirty != value) { mCodeDirty = value; PFire(EProp.CodeDirty); } }
		}
		bool mCodeDirty = true;

		// settings: the technology's own values over its machine's
		public Dictionary<SH, object> SHDict { get; set; }
		public ISheafSite SHParent => FMachine;
		public string SHName => Owner.DisplayName;
		public FoldCAMSettings Settings => new(this);
		public Sheaf FullSettings => Settings;

		/// <summary>The KB40 pallet the part is loaded from (null unless the machine uses the KB40 loader)</summary>
		public KB40Pallet QPallet => Settings.UsingKB40 ? mPallet ??= new KB40Pallet(this) : null;
		KB40Pallet mPallet;

		#region The frame shown
		/// <summary>The frame shown (one on a skipped fold, no stage, shows its side's last fold made); setting it fires
		/// SimFrame (and Stage and SimStage when the stage changes)</summary>
		public FSimFrame SimFrame
		{
			get => mFrame ??= new FSimFrame(Stages.FirstOrDefault());
			set
			{
				var old = mFrame?.Stage;
				mFrame = value ?? new FSimFrame(Stages.FirstOrDefault());
				if (mFrame.Stage is FoldOp { IsSkipped: true } op && op.Section.Ops.LastOrDefault(a => !a.IsSkipped) is { } made)
					mFrame = made[mFrame.Step.Phase] is { } step ? new FSimFrame(step, mFrame.Lie) : new FSimFrame(made);
				PFire(EProp.SimFrame);
				if (old != mFrame.Stage) { PFire(EProp.Stage); PFire(EProp.SimStage); }
			}
		}
		FSimFrame mFrame;

		public FSimStage SimStage => SimFrame.Stage;

		public ImmutableArray<ISimStage> IStages => mIStages is { } s && s.SequenceEqual(NavStages) ? s : (mIStages = [.. NavStages]).Value;
		ImmutableArray<ISimStage>? mIStages;

		public SFrame Frame
		{
			get
			{
				var f = SimFrame;
				return new SFrame(f.Stage == null ? -1 : Array.IndexOf(NavStages, f.Stage), f.Stage == null ? 0 : Math.Max(0, f.Stage.Steps.IndexOf(f.Step)), f.Lie);
			}
			set
			{
				if (value.Stage < 0 || value.Stage >= NavStages.Length) { SimFrame = new FSimFrame((FSimStage) null); return; }
				int i = value.Stage, d = i < Frame.Stage ? -1 : 1;
				while (NavStages[i] is FoldOp { IsSkipped: true }) i += d;		// a skipped fold's box: on to the next stage made that way
				var steps = NavStages[i].Steps;
				SimFrame = steps.Count == 0 ? new FSimFrame(NavStages[i]) : new FSimFrame(steps[Math.Clamp(value.Step, 0, steps.Count - 1)], value.Lie);
			}
		}

		public int[] SelStages
		{
			get => mSel;
			set { mSel = value ?? []; PFire(EProp.Selected); }
		}
		int[] mSel = [];

		/// <summary>A fold drags the other folds of its side along</summary>
		public int[] DragStages => SimStage is FoldOp op
			? Enumerable.Range(0, NavStages.Length).Where(i => NavStages[i] is FoldOp o && o.Section == op.Section).ToArray() : [];

		public bool Thumbnailing => false;

		/// <summary>Takes the order of the folds from the stages given (the sides in the order their first fold comes,
		/// each side's folds as given). Allowed if loading stays first, unloading last and each side's folds together.</summary>
		public bool SetSequence(IList<ISimStage> order, bool test)
		{
			var ops = order.OfType<FoldOp>().ToList();
			var sides = new List<FoldSection>();
			foreach (var op in ops)
				if (sides.Count == 0 || sides[^1] != op.Section)
				{
					if (sides.Contains(op.Section)) return false;
					sides.Add(op.Section);
				}
			bool ok = order.Count > 0 && order[0] is FLoadStage && order[^1] is FUnloadStage;
			if (!ok || test) return ok;
			foreach (var s in sides)
			{
				var mine = ops.Where(a => a.Section == s).ToList();
				s.Ops.RemoveAll(mine.Contains);
				s.Ops.InsertRange(0, mine);
			}
			var req = new FoldSeqRequest();
			req.Sides.AddRange(sides.Select(a => new FoldSeqRequest.Side(a)));
			Retool(req);
			return true;
		}
		#endregion

		#region Changes
		/// <summary>Runs the checks again and shows the frame anew</summary>
		public void DoNudge()
		{
			Simulate();
			PFire(EProp.SimFrame);
		}

		/// <summary>The machine's tool inventory changed: the tools are checked again</summary>
		public void InventoryChanged()
		{
			Simulate();
			CodeDirty = true;
		}

		/// <summary>Shows the frame anew; full (or rev) checks the stages again first, after a change of the setup;
		/// rPick makes the unloading steps again first (after its pick changed)</summary>
		public void Redraw(bool full = false, bool rev = false, bool rPick = false)
		{
			if (rPick) Unloading?.ResetSteps();
			if (full || rev || rPick) Simulate();
			PFire(EProp.SimFrame);
		}

		/// <summary>The blade holder's settings changed: the tooling is made again</summary>
		public void ZBWCarrierDirty()
		{
			Settings.ZBWConfig.Sanitize();
			Rebuild();
		}
		#endregion

		// ISheafEditFilter: all the fold settings show
		public Sheaf.EState GetState(SH sh) => Sheaf.EState.Normal;

		public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
		public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
		public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
		PropChangedHandler mPCHandler;
	}
}
