namespace Flux;

/// <summary>Stands for the angle sensor disks of a punch mount when they are picked (their tips panel)</summary>
public sealed record SensorDiskProxy(BendMount Mount);
