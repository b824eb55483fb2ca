namespace Flux;

/// <summary>Interpolates the wrist posture along a run of commands by the distance travelled from its start.</summary>
public class FanCmdSeqPostureIntr(IEnumerable<FanCmd> cmds)
{
    public List<FanCmd> CoreCmds { get; } = [.. cmds];

    public double Length => CoreCmds.Sum(a => a.Length);

    /// <summary>The posture offset along the commands (clamped to their ends; null if there are none)</summary>
    public WristPosture GetOffsetPosture(double offset)
    {
        if (CoreCmds.Count == 0) return null;
        foreach (var cmd in CoreCmds)
        {
            double len = cmd.Length;
            if (offset <= len)
            {
                double t = len > 0 ? Math.Max(0, offset) / len : 0;
                return new WristPosture(cmd.A.Position.Along(t, cmd.B.Position), cmd.A.Pose.Lerp(cmd.B.Pose, t));
            }
            offset -= len;
        }
        var last = CoreCmds[^1].B;
        return new WristPosture(last.Position, last.Pose);
    }
}
