using Flux.Internal;

namespace Flux
{
	/// <summary>Loading: the part is placed on the table, centred against the gauges, gripped and measured.</summary>
	public partial class FLoadStage(FoldTech tech) : FSimStage(tech)
	{
		public override FoldOp Op => Tech.Ops.FirstOrDefault(a => !a.IsSkipped) ?? Tech.Ops.FirstOrDefault();
		public override string NavTag => "L";
		public override string LeftIcon => "load";

		protected override IEnumerable<FoldStep> MakeSteps()
		{
			yield return new FoldStep(this, EFPhase.Placement);
			yield return new FoldStep(this, EFPhase.PreCentering);
			yield return new FoldStep(this, EFPhase.GuideCentered);
			yield return new FoldStep(this, EFPhase.Grip);
		}
	}
}
