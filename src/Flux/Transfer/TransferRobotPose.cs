namespace Flux;

/// <summary>Where a transfer robot is at a moment: its carriage on the track (X), its gripper's tip on the floor, and
/// whether the tip lies within the robot's reach of the carriage.</summary>
public readonly record struct TransferRobotPose(double TrackX, Point3 Tip, bool InReach);
