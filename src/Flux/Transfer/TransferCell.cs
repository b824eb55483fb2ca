namespace Flux;

/// <summary>A transfer cell: the floor, one or two robots on a track, and the components the part is moved between.
/// The robots are devices: only their names and spans are kept here.</summary>
public class TransferCell : INotifyPropChanged
{
    public TransferCell(string name) => Name = name;

    /// <summary>The cells known to the program (saved ones are added when saved)</summary>
    public static TransferCell[] All => [.. sAll];
    static readonly List<TransferCell> sAll = [];

    public string Name { get; set; }
    public bool Editing { get; set; }
    public Bound2 Floor { get; set; } = new(-5000, -3000, 5000, 3000);
    public DRange TrackSpan { get; set; } = new(-4000, 4000);
    public List<TTComponent> Components { get; } = [];

    /// <summary>The robot models (Robot2 null: one robot)</summary>
    public Robot Robot1 { get => mRobot1; set { mRobot1 = value; PFire(EProp.Cell); } }
    public Robot Robot2 { get => mRobot2; set { mRobot2 = value; PFire(EProp.Cell); } }
    Robot mRobot1 = Robot.Load("BM150"), mRobot2;

    public string Robot1Name { get; set; } = "R1";
    public string Robot2Name { get; set; } = "R2";
    public bool TwoRobots => Robot2 != null;

    /// <summary>The part of the track the robot works on (0: robot 1, 1: robot 2)</summary>
    public DRange RobotSpan(int robot)
        => !TwoRobots ? TrackSpan : robot == 0 ? new(TrackSpan.Min, Robot1Max) : new(Robot2Min, TrackSpan.Max);

    /// <summary>Robot 1 works up to this x on the track, robot 2 from Robot2Min</summary>
    public double Robot1Max { get; set; }
    public double Robot2Min { get; set; }

    /// <summary>The space of the cell (floor up to 2 m)</summary>
    public Bound3 Bound => new(Floor.XMin, Floor.YMin, 0, Floor.XMax, Floor.YMax, 2000);

    /// <summary>The technology using the cell now</summary>
    public TransferTech InUseBy { get; private set; }

    public void MarkInUse(TransferTech tech)
    {
        InUseBy = tech;
        PFire(EProp.Cell);
    }

    /// <summary>Keeps the cell among All</summary>
    public void Save()
    {
        if (!sAll.Contains(this)) sAll.Add(this);
    }

    public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "",
                       [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
    public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
    PropChangedHandler mPCHandler;
}
