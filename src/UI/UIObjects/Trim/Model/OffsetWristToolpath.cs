namespace Flux;

/// <summary>The offset-wrist toolpath of a trim technology: a block of commands per cut (lead-in, then round the
/// contour), rapid traversals between them, poses chosen continuous, and the issues where the machine cannot follow.</summary>
public class OffsetWristToolpath
{
    public OffsetWristToolpath(TrimTech tech)
    {
        Tech = tech;
        double refSwivel = 0;
        TrimCmdSeqBlock prev = null;
        foreach (var cut in tech.Cuts)
        {
            var blk = new TrimCmdSeqBlock(cut, MakeCutCmds(cut, ref refSwivel));
            if (prev != null) Blocks.Add(new TraversalCmdSeqBlock(tech, prev.FanCmds[^1].B, blk.FanCmds[0].A));
            Blocks.Add(blk);
            mCuts[cut] = blk;
            mIssues[cut] = FindIssues(cut, blk);
            prev = blk;
        }
    }

    public TrimTech Tech { get; }

    /// <summary>The blocks in machining order (cuts and the traversals between them)</summary>
    public List<OffsetWristCmdSeqBlockBase> Blocks { get; } = [];

    public TrimCmdSeqBlock GetBlock(TrimCutCAM cut) => mCuts.GetValueOrDefault(cut);
    public List<TrimIssue> GetIssues(TrimCutCAM cut) => mIssues.GetValueOrDefault(cut) ?? [];

    /// <summary>The length of the cut's commands (0 if it is not cut)</summary>
    public double ComputeLength(TrimCutCAM cut) => GetBlock(cut)?.Length ?? 0;

    /// <summary>The postures along the whole toolpath</summary>
    public FanCmdSeqPostureIntr GetSimPostureIntr() => new(Blocks.SelectMany(a => a.FanCmds));

    /// <summary>The postures along one cut</summary>
    public FanCmdSeqPostureIntr GetSimPostureIntr(TrimCutCAM cut) => new(GetBlock(cut)?.FanCmds ?? []);

    List<FanCmd> MakeCutCmds(TrimCutCAM cut, ref double refSwivel)
    {
        var stances = cut.GetCutStances();
        var pegs = new List<FencePeg>();
        for (int i = 0; i < stances.Count; i++)
        {
            var pose = cut.PoseOverrides.TryGetValue(i, out var p) ? p : Tech.ComputePose(stances[i].Vector, refSwivel);
            refSwivel = pose.Swivel;
            pegs.Add(new FencePeg(stances[i].Point, stances[i].Vector, pose));
        }
        var cmds = new List<FanCmd>();
        if (cut.ApproachLength > 0 && pegs.Count > 1)
        {
            var entry = pegs[0];
            var dir = (pegs[1].Position - entry.Position).Normalized();
            var start = entry.Position - dir * (cut.ApproachLength * Math.Cos(cut.ApproachAngle))
                        + entry.Attitude * (cut.ApproachLength * Math.Sin(cut.ApproachAngle));
            cmds.Add(new FanCmd(entry with { Position = start }, entry, true));
        }
        for (int i = 1; i < pegs.Count; i++) cmds.Add(new FanCmd(pegs[i - 1], pegs[i], true));
        return cmds;
    }

    /// <summary>The runs of fence pegs the machine cannot take, as offset ranges along the cut</summary>
    List<TrimIssue> FindIssues(TrimCutCAM cut, TrimCmdSeqBlock blk)
    {
        var issues = new List<TrimIssue>();
        var mc = Tech.TrimMachine;
        double offset = 0, start = double.NaN;
        for (int i = 0; i <= blk.FanCmds.Count; i++)
        {
            var peg = i < blk.FanCmds.Count ? blk.FanCmds[i].A : blk.FanCmds[^1].B;
            bool bad = !mc.IsWithinLimits(peg.Position, peg.Pose);
            if (bad && double.IsNaN(start)) start = offset;
            if (!bad && !double.IsNaN(start)) { issues.Add(new TrimIssue(cut, new DRange(start, offset))); start = double.NaN; }
            if (i < blk.FanCmds.Count) offset += blk.FanCmds[i].Length;
        }
        if (!double.IsNaN(start)) issues.Add(new TrimIssue(cut, new DRange(start, offset)));
        return issues;
    }

    readonly Dictionary<TrimCutCAM, TrimCmdSeqBlock> mCuts = [];
    readonly Dictionary<TrimCutCAM, List<TrimIssue>> mIssues = [];
}
