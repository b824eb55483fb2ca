namespace Flux;

/// <summary>The kinematics of the trim machine's offset wrist. From the machine point M (the top of the vertical swivel
/// axis C, what the X/Y/Z axes move) the chain goes down the C axis by Drop, out sideways by Offset (along the
/// swivel-turned Y axis) to the swing axis B (along the swivel-turned X axis), then along the nozzle by Nozzle to the
/// tip. The attitude is the unit vector from the tip back up the nozzle: (sin s sin c, -sin s cos c, cos s).</summary>
public class OffsetWristXform(double drop, double offset, double nozzle)
{
    public double Drop { get; } = drop;
    public double Offset { get; } = offset;
    public double Nozzle { get; } = nozzle;

    /// <summary>The attitude of a pose (unit vector from the nozzle tip towards the wrist)</summary>
    public Vector3 Attitude(WristPose pose)
    {
        double ss = Math.Sin(pose.Swing), cs = Math.Cos(pose.Swing), sc = Math.Sin(pose.Swivel), cc = Math.Cos(pose.Swivel);
        return new(ss * sc, -ss * cc, cs);
    }

    /// <summary>Inverse kinematics of the attitude: (swivel, swing), the branch whose swivel is nearest refSwivel
    /// (near vertical the swivel is free and stays at refSwivel)</summary>
    public (double Swivel, double Swing) ComputeWristPosture(Vector3 attitude, double refSwivel = 0)
    {
        var a = attitude.Normalized();
        double swing = Math.Acos(Math.Clamp(a.Z, -1, 1));
        if (Math.Sin(swing) < 1e-9) return (refSwivel, swing);
        double swivel = Math.Atan2(a.X, -a.Y);
        double d = TrimUtil.NormalizedSwivel(swivel - refSwivel);
        if (Math.Abs(d) > Math.PI / 2)
        {   swivel += Math.PI;
            swing = -swing;
            d = TrimUtil.NormalizedSwivel(swivel - refSwivel);
        }
        return (refSwivel + d, swing);
    }

    /// <summary>The machine point M that puts the nozzle tip at tcp with the given pose</summary>
    public Point3 MachinePoint(Point3 tcp, WristPose pose) => tcp - TipFromMachine(pose);

    /// <summary>Forward kinematics: the nozzle tip for the machine point M and the pose</summary>
    public Point3 Tip(Point3 machinePt, WristPose pose) => machinePt + TipFromMachine(pose);

    /// <summary>The point on the swing axis where the nozzle is hinged, for the machine point M and the pose</summary>
    public Point3 SwingPivot(Point3 machinePt, WristPose pose) => machinePt + Turned(0, Offset, -Drop, pose.Swivel);

    Vector3 TipFromMachine(WristPose pose)
        => Turned(0, Offset + Nozzle * Math.Sin(pose.Swing), -Drop - Nozzle * Math.Cos(pose.Swing), pose.Swivel);

    /// <summary>(x, y, z) turned about the vertical by the swivel</summary>
    static Vector3 Turned(double x, double y, double z, double swivel)
    {
        double c = Math.Cos(swivel), s = Math.Sin(swivel);
        return new(x * c - y * s, x * s + y * c, z);
    }
}
