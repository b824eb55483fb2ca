namespace Flux;

/// <summary>A stretch of a cut (offsets along its commands) where the machine cannot take the poses.</summary>
public class TrimIssue(TrimCutCAM trimcut, DRange offsetRange)
{
    public TrimCutCAM Trimcut { get; } = trimcut;
    public DRange OffsetRange { get; } = offsetRange;
    public double Length => OffsetRange.Length;
}
