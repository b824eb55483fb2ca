namespace Flux.Internal
{
	/// <summary>A step that turns the part: it turns during RotateLies (one stretch of the step's lie for a single
	/// turn, two with a stop between for a plan in two turns).</summary>
	public class FSRotateEx : FoldStep
	{
		public FSRotateEx(FSimStage stage, EFPhase phase, FRotatePlan plan, double count, string tag) : base(stage, phase, count, tag) => Plan = plan;

		public FRotatePlan Plan { get; }

		public IEnumerable<DRange> RotateLies => Plan.Double ? [new DRange(0, 0.45), new DRange(0.55, 1)] : [new DRange(0, 1)];
	}
}
