namespace Flux;

/// <summary>The wrist pose at one fence peg of a cut, which the user may override.</summary>
public class TrimPosePresenter(TrimCutCAM cut, int index)
{
    public TrimCutCAM Cut { get; } = cut;
    public int Index { get; } = index;
    public TrimTech Tech => Cut.Tech;

    /// <summary>The pose at the peg (the user's if overridden)</summary>
    public WristPose Pose => GetPosePegStance().Pose;

    public bool IsOverridden => Cut.PoseOverrides.ContainsKey(Index);
    public bool SwivelArmLocked => Cut.SwivelArmLocks.Contains(Index);

    /// <summary>The presenters of the pegs before and after (round the cut)</summary>
    public TrimPosePresenter Prev => new(Cut, (Index - 1 + PegCount) % PegCount);
    public TrimPosePresenter Next => new(Cut, (Index + 1) % PegCount);

    /// <summary>The fence peg (the contour stance, without the lead-in) this presenter stands for</summary>
    public FencePeg GetPosePegStance()
    {
        var cmds = Cut.CmdSeq.FanCmds;
        var contour = cmds.Skip(cmds.Count - (PegCount - 1)).ToList();
        return Index == 0 ? contour[0].A : contour[Index - 1].B;
    }

    /// <summary>Sets the user's pose at the peg (the toolpath is made again)</summary>
    public void UpdatePose(WristPose pose, bool lockSwivelArm)
    {
        Cut.PoseOverrides[Index] = pose;
        if (lockSwivelArm) Cut.SwivelArmLocks.Add(Index); else Cut.SwivelArmLocks.Remove(Index);
        Tech.ToolpathDirty();
    }

    /// <summary>Drops the user's pose</summary>
    public void Reset()
    {
        Cut.PoseOverrides.Remove(Index);
        Cut.SwivelArmLocks.Remove(Index);
        Tech.ToolpathDirty();
    }

    /// <summary>The number of pegs round the cut (stances, the closing one included)</summary>
    int PegCount => Cut.GetCutStances().Count;
}
