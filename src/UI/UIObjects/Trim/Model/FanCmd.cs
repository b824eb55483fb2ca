namespace Flux;

/// <summary>How a command moves the wrist's axes from its start pose to its end pose.</summary>
public enum EPoseIntr { Fixed, Swing, Swivel, Both }

/// <summary>One NC command of the trim toolpath: a straight move of the nozzle tip from A to B while the wrist's pose
/// fans from A's to B's; a cut (or lead-in) or a rapid traversal.</summary>
public class FanCmd(FencePeg a, FencePeg b, bool isCut)
{
    public FencePeg A { get; } = a;
    public FencePeg B { get; } = b;
    public bool IsCut { get; } = isCut;

    public double Length => A.Position.DistTo(B.Position);

    /// <summary>The pegs at the ends of the command</summary>
    public IEnumerable<FencePeg> GetFencePegs() => [A, B];

    public EPoseIntr PoseIntrType
    {
        get
        {
            bool swivel = Math.Abs(TrimUtil.NormalizedSwivel(B.Pose.Swivel - A.Pose.Swivel)) > 1e-9;
            bool swing = Math.Abs(B.Pose.Swing - A.Pose.Swing) > 1e-9;
            return swivel && swing ? EPoseIntr.Both : swivel ? EPoseIntr.Swivel : swing ? EPoseIntr.Swing : EPoseIntr.Fixed;
        }
    }

    /// <summary>The NC word of the command: G01 for a cut, G00 for a rapid</summary>
    public string GetNcCmdName() => IsCut ? "G01" : "G00";
}
