namespace Flux;

public partial class TransferTech
{
    /// <summary>How high the gripper lifts the part over a table before moving it (mm)</summary>
    public const double LiftHeight = 200;

    /// <summary>Height of a robot's tip at rest over its carriage (mm)</summary>
    public const double HomeHeight = 1000;

    /// <summary>The cup grippers the robots may carry</summary>
    static readonly BCupGrip[] sGripperLib = [BCupGrip.MakeGrid("Cup gripper 2x2", 2, 2, 120, 1),
        BCupGrip.MakeGrid("Cup gripper 3x4", 3, 4, 120, 2), BCupGrip.MakeGrid("Cup gripper 4x6", 4, 6, 150, 3)];

    /// <summary>The gripper of each robot (robot 1 first), as components of the cell</summary>
    public TTComponent[] Grippers
    {
        get
        {
            int n = Cell.TwoRobots ? 2 : 1;
            if (mGrippers?.Length != n)
            {
                var old = mGrippers ?? [];
                mGrippers = [.. Enumerable.Range(0, n).Select(i => i < old.Length ? old[i] : new TTComponent(Cell, sGripperLib[1], CoordSystem.World))];
            }
            return mGrippers;
        }
    }
    TTComponent[] mGrippers;

    /// <summary>Puts the gripper on the robot (0: robot 1)</summary>
    public void SetGripper(int robot, BGripper gripper)
    {
        var g = Grippers[robot];
        g.Item = gripper;
        g.Name = gripper.Name;
        CodeDirty = true;
        PFire(EProp.Cell);
    }

    /// <summary>The grippers the robots may carry; filtered: only those whose footprint fits on the flat part (either
    /// way round)</summary>
    public IEnumerable<BGripper> GetGrippers(bool filtered)
    {
        var b = Part?.Dwg?.Bound;
        if (!filtered || b == null || b.Value.IsEmpty) return sGripperLib;
        double w = b.Value.Width, h = b.Value.Height;
        return sGripperLib.Where(g => g.FPBound.Width <= w && g.FPBound.Height <= h || g.FPBound.Width <= h && g.FPBound.Height <= w);
    }

    /// <summary>The blank's pose on a table: from its drawing's coordinates to the middle of its underside</summary>
    public Matrix3 ZeroPoseSheet
        => Part?.Dwg?.Bound is { IsEmpty: false } b ? Matrix3.Translation(new Vector3(-(b.XMin + b.XMax) / 2, -(b.YMin + b.YMax) / 2, 0)) : Matrix3.Identity;

    /// <summary>The finished part's pose on a table: from its model's coordinates to the middle of its underside</summary>
    public Matrix3 OnePoseSheet
        => Part?.Model?.Bound is { IsEmpty: false } b ? Matrix3.Translation(new Vector3(-(b.XMin + b.XMax) / 2, -(b.YMin + b.YMax) / 2, -b.ZMin)) : Matrix3.Identity;

    /// <summary>The gripper's tip at the middle of the top of the blank (or finished part), its Z pointing down</summary>
    public SMPartState DefaultPartState(bool finished)
    {
        var pose = finished ? OnePoseSheet : ZeroPoseSheet;
        var mid = Point3.Zero * pose.GetInverse();
        double top = finished ? Part?.Model?.Bound is { IsEmpty: false } b ? b.ZMax : 0 : Part?.Thickness ?? 0;
        var tip = new CoordSystem(new Point3(mid.X, mid.Y, top), Vector3.XAxis, -Vector3.YAxis);
        return new SMPartState(Part?.Model, Matrix3.To(tip), pose);
    }

    /// <summary>The robot's pose at the simulation's frame (0: robot 1). The robot of the stage shown comes down over
    /// the part at A, grips it, lifts it, carries it over B and lowers it; the other rests in the middle of its span.
    /// The carriage follows the tip along the track within the robot's span.</summary>
    public TransferRobotPose GetRobotPose(int robot)
    {
        var model = robot == 0 ? Cell.Robot1 : Cell.Robot2 ?? throw new ArgumentOutOfRangeException(nameof(robot));
        var span = Cell.RobotSpan(robot);
        var f = Frame;
        if (f.Stage < 0 || f.Stage >= Stages.Length || Stages[f.Stage].UseRobot2 != (robot == 1) || f.Step < 0)
        {
            double home = (span.Min + span.Max) / 2;
            return new TransferRobotPose(home, new Point3(home, 0, HomeHeight), true);
        }
        var s = Stages[f.Stage];
        var up = new Vector3(0, 0, LiftHeight);
        Point3 a = s.PartState.TipInPlacement * Matrix3.To(s.A.Local) * s.A.Shelf.Xfm, b = s.PartState.TipInPlacement * Matrix3.To(s.B.Local) * s.B.Shelf.Xfm;
        double t = f.Lie;
        Point3 tip = s.Steps[Math.Min(f.Step, s.Steps.Length - 1)].Phase switch {
            EBPhase.Pick => a + up * (1 - t),
            EBPhase.OnDock => a,
            EBPhase.Pickup => a + up * t,
            EBPhase.PickupLeaveReady => a + up + (b - a) * t,
            _ => b + up * (1 - t),
        };
        double x = Math.Clamp(tip.X, span.Min, span.Max);
        return new TransferRobotPose(x, tip, Math.Sqrt((tip.X - x) * (tip.X - x) + tip.Y * tip.Y) <= model.Reach);
    }
}
