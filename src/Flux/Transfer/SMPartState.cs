namespace Flux;

/// <summary>The part held by a transfer gripper: the part's model, the gripper's tip frame in the part's coordinates
/// (PartToTip.ToCS(); its Z points into the part) and the part's pose on a table (TransferTech.ZeroPoseSheet for the
/// blank, OnePoseSheet for the finished part).</summary>
public class SMPartState(Model3 model, Matrix3 partToTip, Matrix3 partPose)
{
    public Model3 Model { get; } = model;
    public Matrix3 PartToTip { get; } = partToTip;
    public Matrix3 PartPose { get; } = partPose;

    /// <summary>The tip's origin in the placement of the part (origin: the middle of the part's underside)</summary>
    public Point3 TipInPlacement => PartToTip.ToCS().Org * PartPose;
}
