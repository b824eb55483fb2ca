using Flux.Internal;

namespace Flux
{
	/// <summary>Unloading: the finished part is released and carried off the table.</summary>
	public partial class FUnloadStage(FoldTech tech) : FSimStage(tech)
	{
		public override FoldOp Op => Tech.LastValidOp;
		public override string NavTag => "U";
		public override string LeftIcon => "unload";

		/// <summary>How the part leaves the machine (kept by the technology)</summary>
		public FUnloadInfo Info => Tech.UnloadInfo;

		public static implicit operator FUnloadInfo(FUnloadStage s) => s?.Info;

		/// <summary>Released, turned when asked, then pushed back under the blade holder, taken by the KB40 unloader,
		/// or carried forward over the table</summary>
		protected override IEnumerable<FoldStep> MakeSteps()
		{
			var info = Info;
			yield return new FoldStep(this, EFPhase.UnloadA);
			if (info.UsingRotation)
				yield return new FSRotateEx(this, EFPhase.UnloadRotate, info.Plan, Math.Max(1, Math.Round(Math.Abs(info.RotAngle) / (Math.PI / 2))), Tech.Rotary ? "Quarter" : "HandQuarter");
			if (info.CouldUseKB40 && (info.DisablePushback || !info.CouldDoPushback))
				yield return new FoldStep(this, EFPhase.UnloadBlank);
			else
			{
				yield return new FoldStep(this, EFPhase.UnloadHorizontal);
				yield return new FoldStep(this, EFPhase.UnloadComplete);
			}
		}
	}
}
