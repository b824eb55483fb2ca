using System.Collections.Immutable;

namespace Flux;

/// <summary>The transfer of a part through a cell: the positions clicked in sequence, a stage between each two (picked
/// up first, then moved by the robot whose span holds the destination, or handed on by an index table), the frame of
/// the simulation, and the program.</summary>
public partial class TransferTech : ISimRoot
{
    public TransferTech(Part part, TransferCell cell)
    {
        Part = part;
        mCell = cell;
    }

    public Part Part { get; }

    public TransferCell Cell
    {
        get => mCell;
        set { mCell = value; ResetSequence(); }
    }

    /// <summary>True while clicks on components add positions</summary>
    public bool Sequencing { get; set; }

    public List<TransferPos> Positions { get; } = [];
    public TransferStage[] Stages { get; private set; } = [];
    public bool CodeDirty { get => mCodeDirty; set { mCodeDirty = value; PFire(EProp.CodeDirty); } }
    public object AgentState { get; set; }

    /// <summary>The last program made</summary>
    public string Code { get; private set; }

    /// <summary>Adds the component as the next position of the part (sla: the grip side, kept in the placement's
    /// name only); the stages are made again</summary>
    public void AddSequence(TTComponent comp, string sla)
    {
        var local = new CoordSystem(new Point3((comp.TableBound.XMin + comp.TableBound.XMax) / 2, (comp.TableBound.YMin + comp.TableBound.YMax) / 2, comp.TableBound.ZMax));
        Positions.Add(new TransferPos(comp, local, Positions.Count > 0));
        MakeStages();
    }

    public void ResetSequence()
    {
        Positions.Clear();
        MakeStages();
    }

    /// <summary>Writes the program: one block per stage (robot, from, to, target on the floor)</summary>
    public void GenerateCode()
    {
        var sb = new System.Text.StringBuilder($"; transfer {Part?.DisplayName} in {Cell.Name}\n");
        foreach (var (s, i) in Stages.Select((s, i) => (s, i)))
        {
            var to = s.B.Local.Org * s.B.Shelf.Xfm;
            sb.AppendLine($"N{(i + 1) * 10} {s.Kind.ToString().ToUpperInvariant()} R{(s.UseRobot2 ? 2 : 1)} FROM \"{s.A.Shelf.Name}\" TO \"{s.B.Shelf.Name}\" X{to.X:0.###} Y{to.Y:0.###} Z{to.Z:0.###}");
        }
        sb.AppendLine("M30");
        Code = sb.ToString();
        CodeDirty = false;
    }

    void MakeStages()
    {
        var stages = new List<TransferStage>();
        for (int i = 1; i < Positions.Count; i++)
        {
            TransferPos a = Positions[i - 1], b = Positions[i];
            var kind = i == 1 ? TransferStage.EKind.Pickup : a.Shelf == b.Shelf ? TransferStage.EKind.Table : TransferStage.EKind.Robot;
            bool robot2 = Cell.TwoRobots && b.Shelf.CS.Org.X > Cell.Robot1Max;
            stages.Add(new TransferStage(this, kind, a, b, robot2));
        }
        Stages = [.. stages];
        mFrame = new SFrame(0);
        CodeDirty = true;
        PFire(EProp.Positions);
        PFire(EProp.Seq);
    }

    #region ISimRoot
    public ImmutableArray<ISimStage> IStages => mIStages is { } s && s.SequenceEqual(Stages) ? s : (mIStages = [.. Stages]).Value;
    ImmutableArray<ISimStage>? mIStages;

    public SFrame Frame
    {
        get => mFrame;
        set { mFrame = value; PFire(EProp.SimFrame); }
    }

    public int[] SelStages { get; set; } = [];
    public int[] DragStages => [];
    public bool Thumbnailing => false;

    /// <summary>Stages follow the positions, so only the order they are in is allowed</summary>
    public bool SetSequence(IList<ISimStage> order, bool test) => order.SequenceEqual(Stages);
    #endregion

    public void PWatch(PropChangedHandler handler, [System.Runtime.CompilerServices.CallerFilePath] string file = "",
                       [System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
    public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

    PropChangedHandler mPCHandler;
    TransferCell mCell;
    SFrame mFrame;
    bool mCodeDirty;
}
