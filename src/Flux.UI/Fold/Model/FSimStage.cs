using System.Collections.Immutable;
using Flux.Internal;

namespace Flux
{
	/// <summary>A stage of the folding simulation (loading, a fold, a rotation, unloading): its steps by phase, the
	/// checks' status with the errors the user masked, and its box in the Navigator.</summary>
	public abstract class FSimStage : ISimStage
	{
		protected FSimStage(FoldTech tech) => Tech = tech;

		public FoldTech Tech { get; }

		/// <summary>The fold the stage belongs to (for loading the first fold, for a rotation the fold after it, for unloading the last)</summary>
		public abstract FoldOp Op { get; }

		/// <summary>The steps of the stage in the order they play</summary>
		public IReadOnlyList<FoldStep> Steps => mSteps ??= [.. MakeSteps()];
		FoldStep[] mSteps;

		/// <summary>The first step of the given phase (null if the stage has none)</summary>
		public FoldStep this[EFPhase phase] => Steps.FirstOrDefault(a => a.Phase == phase);

		protected abstract IEnumerable<FoldStep> MakeSteps();

		/// <summary>Makes the steps again when next asked (after the stage changed)</summary>
		internal void ResetSteps() => mSteps = null;

		/// <summary>What the checks found, masked errors included</summary>
		public EFStatus RawState { get; internal set; }

		/// <summary>What the checks found less the errors the user masked</summary>
		public EFStatus State => RawState & ~mMasked;

		/// <summary>Masks (or unmasks) the errors found now: the program is written in spite of them</summary>
		public void MaskErrors(bool mask) => mMasked = mask ? RawState.E() : EFStatus.None;
		EFStatus mMasked;

		/// <summary>Playing time of the stage (s)</summary>
		public double Duration => Steps.Sum(a => a.Duration);

		/// <summary>The place of the stage in the technology's stages</summary>
		public int Index => Array.IndexOf(Tech.Stages, this);

		// ISimStage
		public ISimRoot Root => Tech;
		public ImmutableArray<ISimStep> ISteps => [.. Steps];
		public abstract string NavTag { get; }
		public IEnumerable<ISimCell> Cells => FSimCell.Make(this);
		public virtual string LeftIcon => null;
		public virtual string RightIcon => State.E() != 0 ? "err" : null;
		object ISimStage.Section => Op?.Section;
		public virtual object Tooltip => NavTag;
		public void OnClick() => BHub.Selection = this;
	}
}
