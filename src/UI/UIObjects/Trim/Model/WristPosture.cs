namespace Flux;

/// <summary>Where the wrist is: the nozzle tip (tool centre point) and the pose of the wrist's two axes.</summary>
public class WristPosture(Point3 point, WristPose pose)
{
    /// <summary>The nozzle tip</summary>
    public Point3 Point { get; } = point;
    public WristPose Pose { get; } = pose;

    public override string ToString() => $"{Point} {Pose}";
}
