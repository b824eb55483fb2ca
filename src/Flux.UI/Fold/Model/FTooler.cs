using Flux.Internal;

namespace Flux
{
	/// <summary>Makes the tooling of a fold technology again for an order of the sides asked by the user.</summary>
	public static class FTooler
	{
		/// <summary>Puts the sides in the order asked and remakes the stages, tooling and checks; the program must be written again</summary>
		public static void Retool(FoldTech tech, FoldSeqRequest req, EDoFlags flags = EDoFlags.None)
		{
			tech.Retool(req);
			tech.CodeDirty = true;
			tech.SimFrame = new FSimFrame(tech.Stages.FirstOrDefault());
		}
	}
}
