using System.Collections.Immutable;

namespace Flux;

/// <summary>A stage of a transfer: the part taken from position A to position B (picked up at the start, moved by a
/// robot, or handed by a table), in the steps approach, grip, lift, move, lower, release.</summary>
public class TransferStage : ISimStage
{
    public enum EKind { Pickup, Robot, Table }

    public TransferStage(TransferTech tech, EKind kind, TransferPos a, TransferPos b, bool useRobot2)
    {
        (Tech, Kind, A, B, UseRobot2) = (tech, kind, a, b, useRobot2);
        double move = Math.Max(0.5, a.Shelf.CS.Org.DistTo(b.Shelf.CS.Org) / RobotSpeed);
        Steps = [new(EBPhase.Pick, 1), new(EBPhase.OnDock, 0.5), new(EBPhase.Pickup, 0.5), new(EBPhase.PickupLeaveReady, move), new(EBPhase.Release, 1)];
    }

    /// <summary>Speed of the robot between components (mm/s)</summary>
    public const double RobotSpeed = 1000;

    public TransferTech Tech { get; }
    public EKind Kind { get; }
    public TransferPos A { get; }
    public TransferPos B { get; }
    public bool UseRobot2 { get; }
    public TransferStep[] Steps { get; }

    /// <summary>How the gripper holds the part in this stage (by default its tip at the middle of the part's top)</summary>
    public SMPartState PartState
    {
        get => mPartState ??= Tech.DefaultPartState(A.FinishedPart);
        set { mPartState = value; Tech.CodeDirty = true; }
    }
    SMPartState mPartState;

    /// <summary>Shows the first step of the given phase at lie</summary>
    public void Goto(EBPhase phase, double lie)
    {
        int step = Array.FindIndex(Steps, a => a.Phase == phase);
        if (step >= 0) Tech.Frame = new SFrame(Array.IndexOf(Tech.Stages, this), step, lie);
    }

    public ISimRoot Root => Tech;
    public ImmutableArray<ISimStep> ISteps => [.. Steps];
    public string NavTag => (Array.IndexOf(Tech.Stages, this) + 1).ToString();
    public IEnumerable<ISimCell> Cells => [];
    public string LeftIcon => null;
    public string RightIcon => UseRobot2 ? "R2" : null;
    public object Section => UseRobot2 ? Color32.Blue : null;
    public object Tooltip => $"{A.Shelf.Name} → {B.Shelf.Name}";
    public void OnClick() => Tech.Frame = new SFrame(Array.IndexOf(Tech.Stages, this));
}
