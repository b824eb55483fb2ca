using Flux.Internal;

namespace Flux
{
	/// <summary>Turning the part between two sides (by the rotor, or by the operator on a machine without one).</summary>
	public partial class FRotateStage : FSimStage
	{
		internal FRotateStage(FoldTech tech, FoldSection from, FoldSection to) : base(tech) => (From, To) = (from, to);

		public FoldSection From { get; }
		public FoldSection To { get; }

		/// <summary>The turn (radians about the machine's Z)</summary>
		public double Angle => Geo.NormalizeAngle(To.Centering.Theta - From.Centering.Theta);

		public override FoldOp Op => To.Ops.FirstOrDefault(a => !a.IsSkipped);
		public override string NavTag => "R";
		public override string LeftIcon => Tech.Rotary ? "rotate" : "hand";

		protected override IEnumerable<FoldStep> MakeSteps()
		{
			double quarters = Math.Max(1, Math.Round(Math.Abs(Angle) / (Math.PI / 2)));
			yield return new FoldStep(this, EFPhase.Release);
			yield return new FSRotateEx(this, EFPhase.Rotate, Plan, quarters * 100 / To.Centering.Speed, Tech.Rotary ? "Quarter" : "HandQuarter");
			yield return new FoldStep(this, EFPhase.Grip);
		}
	}
}
