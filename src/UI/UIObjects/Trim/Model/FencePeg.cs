namespace Flux;

/// <summary>A fence post of the toolpath: where a command starts or ends, with the nozzle's attitude and the wrist pose
/// taken there.</summary>
public readonly record struct FencePeg(Point3 Position, Vector3 Attitude, WristPose Pose);
