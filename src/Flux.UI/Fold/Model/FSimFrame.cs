using Flux.Internal;

namespace Flux
{
	/// <summary>A moment of the folding simulation: the stage, the step within it and the lie (0..1) within the step.
	/// A frame without a stage stands for "none".</summary>
	public class FSimFrame
	{
		public FSimFrame() { }

		/// <summary>The start of the stage</summary>
		public FSimFrame(FSimStage stage) => (Stage, Step) = (stage, stage == null || stage.Steps.Count == 0 ? null : stage.Steps[0]);

		/// <summary>The step at the given lie</summary>
		public FSimFrame(FoldStep step, double lie = 0) => (Stage, Step, Lie) = (step?.Stage, step, Math.Clamp(lie, 0, 1));

		public FSimFrame(FSimFrame f) => (Stage, Step, Lie) = (f?.Stage, f?.Step, f?.Lie ?? 0);

		public FSimStage Stage { get; }
		public FoldStep Step { get; }
		public double Lie { get; }

		public FoldOp Op => Stage?.Op;

		public override string ToString() => Step == null ? "-" : $"{Step}@{Lie:0.###}";
	}
}
