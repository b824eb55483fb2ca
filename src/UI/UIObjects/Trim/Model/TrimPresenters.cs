namespace Flux;

/// <summary>The selectable cut path of a contour (its panel is CmdSeqBlockGlob).</summary>
public class TrimCmdSeqPresenter(TrimCmdSeqBlock cmdSeq)
{
    public TrimCmdSeqBlock CmdSeq { get; } = cmdSeq;
}

/// <summary>The selectable traversal between two cuts.</summary>
public class TraversalCmdSeqPresenter(TraversalCmdSeqBlock cmdSeq)
{
    public TraversalCmdSeqBlock CmdSeq { get; } = cmdSeq;
}

/// <summary>The selectable run of coplanar commands.</summary>
public class CmdCoplanarityInfoPresenter(CmdCoplanarityInfo info)
{
    public CmdCoplanarityInfo CoplanarityInfo { get; } = info;
}
