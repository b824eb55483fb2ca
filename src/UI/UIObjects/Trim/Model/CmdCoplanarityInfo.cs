namespace Flux;

/// <summary>A run of commands lying in one plane (the controller may cut it as a planar move): the plane's tilt from
/// horizontal, the commands and their length.</summary>
public class CmdCoplanarityInfo(TrimTech tech, IEnumerable<FanCmd> cmds, Vector3 normal)
{
    public TrimTech Tech { get; } = tech;
    public List<FanCmd> Cmds { get; } = [.. cmds];
    public Vector3 Normal { get; } = normal;

    /// <summary>The angle between the plane and the horizontal (0..π/2)</summary>
    public double Angle => Math.Acos(Math.Min(1, Math.Abs(Normal.Dot(Vector3.ZAxis))));

    public int CmdCount => Cmds.Count;
    public double Length => Cmds.Sum(a => a.Length);

    public FanCmdSeqPostureIntr GetSimPostureIntr() => new(Cmds);
}
