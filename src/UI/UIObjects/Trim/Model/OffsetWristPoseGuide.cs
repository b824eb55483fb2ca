namespace Flux;

/// <summary>Where the machine point M goes with the nozzle tip held still: turning the swivel at constant swing it
/// runs a horizontal circle; turning the swing at constant swivel a circle in the swivel-turned YZ plane.</summary>
public class OffsetWristPoseGuide
{
    OffsetWristPoseGuide() { }

    /// <summary>The guide circles for the nozzle tip at tcp, the pose, and the nozzle length (the machine's third IK
    /// parameter)</summary>
    public static OffsetWristPoseGuide Create(TrimTech tech, Point3 tcp, WristPose pose, double nozzle)
    {
        var w = tech.TrimMachine.OffsetWristXform;
        double c = pose.Swivel, s = pose.Swing;
        var m = tcp - new Vector3(0, 0, -w.Drop - nozzle * Math.Cos(s));
        var side = new Vector3(-Math.Sin(c), Math.Cos(c), 0);
        return new OffsetWristPoseGuide {
            ConstantSwingCircleRadius = Math.Abs(w.Offset + nozzle * Math.Sin(s)),
            ConstantSwingCircleCenter = m,
            ConstantSwivelCircleRadius = nozzle,
            ConstantSwivelCircleCenter = tcp - side * w.Offset + new Vector3(0, 0, w.Drop),
        };
    }

    public double ConstantSwingCircleRadius { get; private init; }
    public Point3 ConstantSwingCircleCenter { get; private init; }
    public double ConstantSwivelCircleRadius { get; private init; }
    public Point3 ConstantSwivelCircleCenter { get; private init; }
}
