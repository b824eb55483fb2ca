namespace Flux;

/// <summary>A 5-axis laser trimming machine: X/Y/Z gantry travel carrying an offset wrist (swivel C, swing B). A device:
/// the program only reads its data.</summary>
public partial class TrimMachine : Machine
{
    /// <summary>The installed trim machine, or the stock machine (the data below) if none is installed</summary>
    public static TrimMachine Default
    {
        get => sDefault ??= MCIndex.Installed.Where(a => a.Type == "Trim").Select(a => Get(a.Id, silent: true)).OfType<TrimMachine>().FirstOrDefault()
                            ?? new TrimMachine();
        set => sDefault = value;
    }
    static TrimMachine sDefault;

    /// <summary>The wrist's inverse kinematics parameters: drop down the C axis, side offset to the B axis, nozzle length</summary>
    public double[] IKParams { get; init; } = [120, 90, 180];

    /// <summary>The wrist's kinematics made from IKParams</summary>
    public OffsetWristXform OffsetWristXform => mWfm ??= new OffsetWristXform(IKParams[0], IKParams[1], IKParams[2]);
    OffsetWristXform mWfm;

    /// <summary>The travel of the machine point M (gantry axes)</summary>
    public Bound3 Travel { get; init; } = new(0, 0, 0, 3000, 1500, 900);

    /// <summary>Largest swing of the B axis either way</summary>
    public double MaxSwing { get; init; } = 135.0.D2R();

    /// <summary>The tip of the nozzle at home (vertical pose, M at the top middle of the travel)</summary>
    public Point3 Home => OffsetWristXform.Tip(new Point3((Travel.XMin + Travel.XMax) / 2, (Travel.YMin + Travel.YMax) / 2, Travel.ZMax), new WristPose(0, 0));

    /// <summary>True if the machine can take the pose with the nozzle tip at tcp (swing and travel within limits)</summary>
    public bool IsWithinLimits(Point3 tcp, WristPose pose)
    {
        if (Math.Abs(pose.Swing) > MaxSwing + 1e-9) return false;
        var m = OffsetWristXform.MachinePoint(tcp, pose);
        return m.X >= Travel.XMin - 1e-6 && m.X <= Travel.XMax + 1e-6 && m.Y >= Travel.YMin - 1e-6 && m.Y <= Travel.YMax + 1e-6
            && m.Z >= Travel.ZMin - 1e-6 && m.Z <= Travel.ZMax + 1e-6;
    }
}
