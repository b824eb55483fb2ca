namespace Flux;

/// <summary>The poses a block of the toolpath starts and ends with.</summary>
public readonly record struct WristPoseRange(WristPose Start, WristPose End);

/// <summary>A block of consecutive commands of the offset-wrist toolpath (a cut or a traversal).</summary>
public abstract class OffsetWristCmdSeqBlockBase(TrimTech tech, IEnumerable<FanCmd> cmds)
{
    public TrimTech Tech { get; } = tech;
    public List<FanCmd> FanCmds { get; } = [.. cmds];

    public double Length => FanCmds.Sum(a => a.Length);

    public WristPoseRange PoseRange => new(FanCmds[0].A.Pose, FanCmds[^1].B.Pose);

    public FanCmdSeqPostureIntr GetSimPostureIntr() => new(FanCmds);
}

/// <summary>The commands that cut one contour (lead-in included).</summary>
public class TrimCmdSeqBlock(TrimCutCAM owner, IEnumerable<FanCmd> cmds) : OffsetWristCmdSeqBlockBase(owner.Tech, cmds)
{
    public TrimCutCAM Owner { get; } = owner;

    /// <summary>The runs of at least two commands lying in one plane</summary>
    public List<CmdCoplanarityInfo> ComputeCoplanars()
    {
        var runs = new List<CmdCoplanarityInfo>();
        int i = 0;
        while (i < FanCmds.Count)
        {
            var pts = new List<Point3> { FanCmds[i].A.Position, FanCmds[i].B.Position };
            Vector3 normal = Vector3.Zero;
            int j = i + 1;
            for (; j < FanCmds.Count; j++)
            {
                var p = FanCmds[j].B.Position;
                if (normal.IsZero)
                {   var n = (pts[1] - pts[0]) * (p - pts[0]);
                    if (n.Length > 1e-6 * (pts[1] - pts[0]).Length * (p - pts[0]).Length) normal = n.Normalized();
                }
                else if (Math.Abs((p - pts[0]).Dot(normal)) > CoplanarTol) break;
                pts.Add(p);
            }
            if (j - i >= 2 && !normal.IsZero) runs.Add(new CmdCoplanarityInfo(Tech, FanCmds.GetRange(i, j - i), normal));
            i = Math.Max(j, i + 1);
        }
        return runs;
    }

    const double CoplanarTol = 0.01;
}

/// <summary>The rapid move from the end of one cut to the start of the next: up along the exit attitude, across, and
/// down along the entry attitude.</summary>
public class TraversalCmdSeqBlock(TrimTech tech, FencePeg exit, FencePeg entry)
    : OffsetWristCmdSeqBlockBase(tech, Make(exit, entry))
{
    /// <summary>How far the nozzle backs off the part before a traversal</summary>
    public const double Clearance = 50;

    static IEnumerable<FanCmd> Make(FencePeg exit, FencePeg entry)
    {
        var up = exit with { Position = exit.Position + exit.Attitude * Clearance };
        var over = entry with { Position = entry.Position + entry.Attitude * Clearance };
        return [new FanCmd(exit, up, false), new FanCmd(up, over, false), new FanCmd(over, entry, false)];
    }
}
