namespace Flux;

/// <summary>One command of the toolpath, selected to inspect: its length and the poses it moves between.</summary>
public class TrimCmdInspection(TrimTech tech, FanCmd cmd)
{
    public TrimTech Tech { get; } = tech;
    public FanCmd Cmd { get; } = cmd;
    public double CmdLength => Cmd.Length;
    public WristPose PoseA => Cmd.A.Pose;
    public WristPose PoseB => Cmd.B.Pose;
    public EPoseIntr PoseIntrType => Cmd.PoseIntrType;
    public string GetNcCmdName() => Cmd.GetNcCmdName();
    public FanCmdSeqPostureIntr GetSimPostureIntr() => new([Cmd]);
}
