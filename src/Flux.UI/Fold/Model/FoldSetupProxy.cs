namespace Flux.Internal
{
	/// <summary>What the fold setup panel edits: the setup of the technology of a fold, and the object to go back to</summary>
	public class FoldSetupProxy(FoldOp op, object back)
	{
		public FoldOp Op { get; } = op;
		public FoldTech Tech => Op.Tech;
		public object Back { get; } = back;
		public object BackObj => Back;
	}
}
