namespace Flux;

/// <summary>A step of a transfer stage: a phase of the robot's move and how long it takes.</summary>
public class TransferStep(EBPhase phase, double duration) : ISimStep
{
    public EBPhase Phase { get; } = phase;
    public double Duration { get; } = duration;
    public EXferFn XferFn => EXferFn.Ease;
    public string Describe(double lie) => $"{Phase} {lie * 100:0}%";
}
