namespace Flux.Internal
{
	/// <summary>What a fold panel edits when a tool of the machine is picked in the view: the technology, the fold
	/// shown and the frame it was picked at.</summary>
	public abstract class FoldSelectProxy(FoldTech tech)
	{
		public FoldTech Tech { get; } = tech;
		public FSimFrame SimFrame { get; } = new(tech.SimFrame);
		public FoldOp Op => SimFrame.Op ?? Tech.Ops.FirstOrDefault();
	}

	/// <summary>The upper jaw picked</summary>
	public class UpperJawSelectProxy(FoldTech tech) : FoldSelectProxy(tech) { }

	/// <summary>A ZBW blade picked</summary>
	public class FoldBladeSelectProxy(FoldTech tech) : FoldSelectProxy(tech) { }

	/// <summary>The gripper picked</summary>
	public class FoldGripperSelectProxy(FoldTech tech) : FoldSelectProxy(tech) { }

	/// <summary>The rotor picked</summary>
	public class FoldRotorSelectProxy(FoldTech tech) : FoldSelectProxy(tech) { }

	/// <summary>A back gauge picked</summary>
	public class FoldBGSelectProxy(FoldTech tech) : FoldSelectProxy(tech) { }

	/// <summary>The split of the jaw of a fold (the panel that sets the gaps), and the object to go back to</summary>
	public class FoldJawSplitProxy(FoldOp op, object back)
	{
		public FoldOp Op { get; } = op;
		public FoldTech Tech => Op.Tech;
		public object BackObj { get; } = back;
	}
}
