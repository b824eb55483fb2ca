namespace Flux
{
	/// <summary>Walking the stages of the simulation.</summary>
	public static class BSimStages
	{
		/// <summary>The stages that follow the given one (none if it is not among them)</summary>
		public static IEnumerable<IBSimStage> After(this IEnumerable<IBSimStage> stages, object stage)
			=> stages.SkipWhile(a => !ReferenceEquals(a, stage)).Skip(1);
	}
}
