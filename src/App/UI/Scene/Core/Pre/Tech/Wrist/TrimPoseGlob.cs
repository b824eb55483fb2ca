/*
 * Edits the swivel and swing of one wrist pose, keeping a local copy in mPose. Each setter
 * replaces that copy and calls PoseChanged, which pushes it to the simulator posture and the
 * presenter, then redraws. Attaching shows the pose in the simulator and detaching clears it. For
 * developers, OnDraw draws the constant-swing circle taken from an offset-wrist guide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Flux;

[Glob(Draw = true)]
class TrimPoseGlob : Glob
{
    bool _lockSwivelArm;
    WristPose mPose;
    
    public TrimPoseGlob(TrimPosePresenter posePresenter) : base(posePresenter)
    {
        // The pose is normalized here, but ResetPose later stores the presenter's pose as it is.
        mPose = posePresenter.Pose.NormalizedPose();
    }

    TrimTech Tech => PosePresenter.Tech;
    TrimPosePresenter PosePresenter => (TrimPosePresenter)Obj;
    
    #region MI members
    
    public override void GetUI(List<GElement> set)
    {
        Header("Pose info");
        // Swivel is limited to plus or minus pi, and swing to plus or minus 135 degrees.
        set.Add(new GTextBox("Swivel", EGTag.Angle, this, nameof(Swivel), -Math.PI, +Math.PI));
        set.Add(new GTextBox("Swing", EGTag.Angle, this, nameof(Swing), -135.D2R(), +135.D2R()));
        // The checkbox is shown disabled, with its tooltip explaining why.
        set.Add(new GCheckBox("Lock swivel arm", PosePresenter.SwivelArmLocked, SetLockSwivelArm){
            Disabled=true, ToolTip = "Only attitude control, for now"});

        set.Add(new GButton("Alt pose", SetAltPose) { ToolTip = "Sets the alternative pose" });
        set.Add(new GButton("Verticalize", VerticalizePose) { Developer = true });
        // Reset is enabled only when the presenter reports a user override.
        set.Add(new GButton("Reset", ResetPose){ Disabled= !PosePresenter.IsOverridden });
        set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.Prev, PosePresenter.Prev));
        set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.Next, PosePresenter.Next));
    }

    public override void GetTips(List<GElement> set)
    {
        Header("Pose info");
        Info("Normalized pose", mPose);
        Info("User defined", PosePresenter.IsOverridden);
        Info("Vertical pose", PosePresenter.Pose.IsAbsVertical);
    }

    /// <summary>
    /// While true, OnDraw skips the swivel-circle block.
    /// </summary>
    static bool DbgSkipAttitudeFeedback = true;

    public override void OnDraw()
    {
        if (!BA.DeveloperMC)
            return;

        var wpos = PosePresenter.GetPosePegStance().Position;
        // The guide is built from the peg position, the current swivel and swing, and entry 2 of
        // the machine's IK parameters.
        var guide = OffsetWristPoseGuide.Create(Tech, wpos, new WristPose(Swivel, Swing), Tech.TrimMachine.IKParams[2]);
        
        // Swing circle
        double rad = guide.ConstantSwingCircleRadius;
        // A circle whose radius is 0.001 or less is not drawn.
        if (rad > 0.001)
        {
            Lux.Color = Color32.Yellow;
            var circleXY = Pline.MakeCircle(Point2.Zero, guide.ConstantSwingCircleRadius);
            var center = guide.ConstantSwingCircleCenter;
            var shiftV = center - Point3.Zero;
            // The circle is made around the origin in XY, discretized with a 0.1 tolerance and
            // then shifted to the guide's center.
            Lux.Draw(EDraw.Line, circleXY.Discretize(0.1, 0).Select(a => Geo.P3(a.X, a.Y, 0)+shiftV));
        }
        
        // Swivel circle
        if (!DbgSkipAttitudeFeedback)
        {
            Lux.Color = Color32.Cyan;
            var circleXY = Pline.MakeCircle(Point2.Zero, guide.ConstantSwivelCircleRadius);
            var center = guide.ConstantSwivelCircleCenter;
            var xfm = Matrix3.Rotation(EAxis.Y, 90.D2R()) * Matrix3.Rotation(EAxis.Z, 0.0) * Matrix3.Translation(center-Point3.Zero);
            Lux.Draw(EDraw.Line, circleXY.Discretize(0.1, 0).Select(a => Geo.P3(a.X, a.Y, 0) * xfm));
        }
    }

    protected override void OnAttach() => SetSimPosture(mPose);
    protected override void OnDetach() => SetSimPosture(null);
    
    #endregion MI members
    
    // Where things are set to trim machine, pose presenter, etc,
    double Swivel
    {
        // The getter normalizes the swivel as well, so the text box always shows the normalized
        // value.
        get => TrimUtil.NormalizedSwivel(mPose.Swivel);
        set
        {
            mPose = new WristPose(TrimUtil.NormalizedSwivel(value), mPose.Swing);
            PoseChanged();
        }
    }

    double Swing
    {
        get => mPose.Swing;
        set
        {
            mPose = new WristPose(mPose.Swivel, value);
            PoseChanged();
        }
    }

    bool LockSwivelArm
    {
        get => _lockSwivelArm;
        set
        {
            _lockSwivelArm = value;
            PoseChanged();
        }
    }

    void SetLockSwivelArm(bool lockSwivelArm) => LockSwivelArm = lockSwivelArm;

    /// <summary>
    /// Passing null clears the simulator posture, which OnDetach relies on.
    /// </summary>
    void SetSimPosture(WristPose? pose)
    {
        PosePresenter.Tech.TrimSim.CurrentPosture = pose == null ? null : 
                new WristPosture(PosePresenter.GetPosePegStance().Position, pose.Value);
    }

    void PoseChanged()
    {
        SetSimPosture(mPose);
        // The lock flag is passed along with the pose, so toggling LockSwivelArm also resends the
        // pose.
        PosePresenter.UpdatePose(mPose, LockSwivelArm);
        Redraw();
    }

    void ResetPose()
    {
        PosePresenter.Reset();
        mPose = PosePresenter.Pose;
        Refresh();
    }

    #region Alternative poses

    void SetAltPose()
    {
        // Assigning Swivel and then Swing calls PoseChanged twice, so the presenter first receives
        // the new swivel with the old swing. Refresh then rebuilds the UI.
        var normAlt = mPose.AltNormalizedPose();
        Swivel = normAlt.Swivel;
        Swing = normAlt.Swing;
        Refresh();
    }

    void VerticalizePose()
    {
        var normAlt = mPose.Verticalized();
        Swivel = normAlt.Swivel;
        Swing = normAlt.Swing;
        Refresh();
    }
    
    #endregion Alternative poses
}
