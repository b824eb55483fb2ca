namespace Flux;

/// <summary>The cut of one trim contour: where it enters the contour, the lead-in (approach), the poses the user set,
/// its commands and the places the machine cannot take.</summary>
public class TrimCutCAM(TrimContourCAM contour)
{
    public TrimContourCAM Contour { get; } = contour;
    public TrimTech Tech => Contour.Tech;

    /// <summary>The angle the lead-in comes down at (0: along the surface)</summary>
    public double ApproachAngle { get => mAngle; set { mAngle = value; Tech.ToolpathDirty(); } }

    /// <summary>The radius of a curved lead-in (shown only: the lead-in is straight)</summary>
    public double ApproachRadius { get; set; }

    public double ApproachLength { get => mLength; set { mLength = Math.Max(0, value); Tech.ToolpathDirty(); } }

    /// <summary>Where along the contour (arc length) the cut enters</summary>
    public double ContourEntryOffset { get => mEntry; set { mEntry = Math.Clamp(value, 0, Contour.Length); Tech.ToolpathDirty(); } }

    /// <summary>The poses the user set at fence pegs of the cut (by peg index), with the pegs whose swivel arm is locked</summary>
    public Dictionary<int, WristPose> PoseOverrides { get; } = [];
    public HashSet<int> SwivelArmLocks { get; } = [];

    /// <summary>The commands of the cut (null while skipped); made with the toolpath</summary>
    public TrimCmdSeqBlock CmdSeq => Tech.OffsetWristToolpath.GetBlock(this);

    /// <summary>The stretches of the cut the machine cannot take</summary>
    public List<TrimIssue> Issues => Tech.OffsetWristToolpath.GetIssues(this);

    /// <summary>The stances of the cut in order: from the entry round to the entry again (the other way round if the
    /// technology approaches from the other side)</summary>
    public List<Stance> GetCutStances()
    {
        var path = Contour.CreateStancePath();
        double len = Contour.Length, entry = len > 0 ? mEntry / len : 0;
        var lies = StancePath.ComputeLies(path.Stances.Select(a => a.Point).ToList());
        var list = new List<Stance> { path.ComputeStanceAtLie(entry) };
        for (int i = 0; i < lies.Length - 1; i++) if (lies[i] > entry + 1e-9) list.Add(path.Stances[i]);
        for (int i = 0; i < lies.Length - 1; i++) if (lies[i] < entry - 1e-9) list.Add(path.Stances[i]);
        list.Add(list[0]);
        if (Tech.OtherApproachSide) list.Reverse();
        return list;
    }

    double mAngle, mLength = 5, mEntry;
}
