namespace Flux;

/// <summary>The 3D laser trimming of a part: how the part is mounted on the machine (rotations, flip), the blank and
/// the fixture, the trim contours of its components with their cuts, the offset-wrist toolpath, the NC origin, and the
/// simulation of the wrist.</summary>
public class TrimTech : Tech
{
    public TrimTech(Part owner) : base(owner)
    {
        TrimSim = new TrimSim(this);
        TrimCollider = new TrimCollider(this);
        owner.TrimJob.Changed += () => { mJobTech = null; ToolpathDirty(); };
        UpdateMountXfm(0, 0, 0);
        NcOrigin = MountedBound.IsEmpty ? Point3.Zero : new Point3(MountedBound.XMin, MountedBound.YMin, MountedBound.ZMin);
    }

    /// <summary>Largest attitude tilt (lean along the travel) and largest tilt at a stance peg</summary>
    public static readonly double MaxAttitudeTilt = 15.0.D2R(), MaxStanceTilt = 30.0.D2R();

    public TrimMachine TrimMachine { get; set; } = TrimMachine.Default;
    public TrimSim TrimSim { get; }
    public TrimCollider TrimCollider { get; }

    /// <summary>The fixture settings</summary>
    public TrimCAMSettings Settings => Owner.Settings.Trim;

    /// <summary>The view state the trim view left</summary>
    public object AgentState { get; set; }

    /// <summary>The trimming of the job's part components</summary>
    public TrimJobCAM TrimJobTech => mJobTech ??= new TrimJobCAM(this, Owner.TrimJob);

    /// <summary>The cuts of the contours not skipped, parts in order, outer contours last</summary>
    public IEnumerable<TrimCutCAM> Cuts
        => TrimJobTech.Subparts.SelectMany(a => a.Contours.Where(c => !c.IsSkipped).OrderBy(c => c.IsOuter)).Select(a => a.Cut);

    public OffsetWristToolpath OffsetWristToolpath => mToolpath ??= new OffsetWristToolpath(this);

    /// <summary>Drops the toolpath (made again when asked) and tells the views</summary>
    public void ToolpathDirty()
    {
        mToolpath = null;
        Changed?.Invoke();
    }

    /// <summary>Raised when the toolpath, the mount or the fixture changes</summary>
    public event Action Changed;

    #region Tilts and poses
    /// <summary>Attitudes within this angle of vertical are cut vertical (no swivel wandering near the pole)</summary>
    public double SwingProximityTilt { get => mProximity; set { mProximity = Math.Max(0, value); ToolpathDirty(); } }

    /// <summary>How far the nozzle leans along the travel everywhere (0..MaxAttitudeTilt)</summary>
    public double AttitudeTilt { get => mAttTilt; set { mAttTilt = Math.Clamp(value, 0, MaxAttitudeTilt); ToolpathDirty(); } }

    /// <summary>The wrist pose for an attitude, nearest refSwivel, vertical within SwingProximityTilt</summary>
    public WristPose ComputePose(Vector3 attitude, double refSwivel)
    {
        var (c, s) = TrimMachine.OffsetWristXform.ComputeWristPosture(attitude, refSwivel);
        return Math.Abs(s) < mProximity ? new WristPose(refSwivel, 0) : new WristPose(c, s);
    }
    #endregion

    #region Mount
    public (double X, double Y, double Z) GetRotations() => (mRotX, mRotY, mRotZ);

    /// <summary>Turns the part about X, then Y, then Z (about its centre) and sets it on the machine: centred on the
    /// travel, its lowest point at the table (or on the fixture's mount offset)</summary>
    public void UpdateMountXfm(double rotX, double rotY, double rotZ)
    {
        (mRotX, mRotY, mRotZ) = (rotX, rotY, rotZ);
        var b = Owner.SurfaceModel?.Bound ?? Bound3.Empty;
        var c = b.IsEmpty ? Point3.Zero : b.Midpoint;
        var rot = Matrix3.Translation(Point3.Zero - c) * Matrix3.Rotation(EAxis.X, rotX) * Matrix3.Rotation(EAxis.Y, rotY) * Matrix3.Rotation(EAxis.Z, rotZ);
        var pts = PartPoints().Select(p => p * rot).ToList();
        double zMin = pts.Count == 0 ? 0 : pts.Min(p => p.Z);
        var t = TrimMachine.Travel;
        var place = new Vector3((t.XMin + t.XMax) / 2, (t.YMin + t.YMax) / 2, (HasFixture ? Settings.MountOffset : 0) - zMin);
        PartMountXfm = rot * Matrix3.Translation(place);
        mFixture = null;
        ToolpathDirty();
    }

    /// <summary>From part coordinates to the machine's</summary>
    public Matrix3 PartMountXfm { get; private set; } = Matrix3.Identity;

    /// <summary>The part as mounted</summary>
    public Bound3 MountedBound => new(PartPoints().Select(p => p * PartMountXfm));

    /// <summary>Turns the part upside down</summary>
    public void ToggleFlipPart() => UpdateMountXfm(mRotX + Math.PI, mRotY, mRotZ);

    /// <summary>Turns the part a quarter turn counter-clockwise about the vertical</summary>
    public void Rotate90Ccw() => UpdateMountXfm(mRotX, mRotY, mRotZ + Math.PI / 2);

    /// <summary>True when every attitude is turned over (cutting from the other side of the surfaces)</summary>
    public bool ToolingFlipped { get; private set; }

    public void FlipTooling()
    {
        ToolingFlipped = !ToolingFlipped;
        ToolpathDirty();
    }

    /// <summary>Cuts go round their contours the other way (entering from the other side)</summary>
    public bool OtherApproachSide { get => mOtherSide; set { mOtherSide = value; ToolpathDirty(); } }

    IEnumerable<Point3> PartPoints() => Owner.SurfaceModel?.EnumMeshes().SelectMany(a => a.Pts) ?? [];
    #endregion

    #region Blank, fixture, display
    /// <summary>The blank the part is trimmed from (null: none)</summary>
    public SolidShell Blank { get; private set; }
    public bool GotJobBlank => Blank != null;

    public void AddTrimBlank(SolidShell shell)
    {
        Blank = shell;
        Changed?.Invoke();
    }

    public bool ShowTraversals { get => mShowTraversals; set { mShowTraversals = value; Changed?.Invoke(); } }

    public bool HasFixture
    {
        get => mHasFixture;
        set { mHasFixture = value; UpdateMountXfm(mRotX, mRotY, mRotZ); }
    }

    public bool ShowFixture { get => mShowFixture; set { mShowFixture = value; Changed?.Invoke(); } }

    /// <summary>The fixture under the mounted part (null without one)</summary>
    public TrimFixture Fixture => !mHasFixture ? null : mFixture ??= (DbgFixtureBuilder = new TrimFixtureBuilder(Settings)).Build(PartPoints().Count() == 0 ? [] : Owner.SurfaceModel.EnumMeshes(), PartMountXfm);

    /// <summary>The builder of the last fixture (its debug sections)</summary>
    public TrimFixtureBuilder DbgFixtureBuilder { get; private set; }

    /// <summary>The fixture settings changed: it is made again when asked</summary>
    public void DirtyFixture()
    {
        mFixture = null;
        UpdateMountXfm(mRotX, mRotY, mRotZ);
    }
    #endregion

    #region NC origin, simulation
    /// <summary>The origin of the NC program, in machine coordinates</summary>
    public Point3 NcOrigin { get => mNcOrigin; set { mNcOrigin = value; Changed?.Invoke(); } }

    /// <summary>The space the wrist (machine point and swing pivot) goes through along the toolpath</summary>
    public Bound3 WristReachBound
    {
        get
        {
            var w = TrimMachine.OffsetWristXform;
            var pegs = OffsetWristToolpath.Blocks.SelectMany(a => a.FanCmds).SelectMany(a => a.GetFencePegs());
            return new Bound3(pegs.SelectMany(p => { var m = w.MachinePoint(p.Position, p.Pose); return new[] { m, w.SwingPivot(m, p.Pose) }; }));
        }
    }
    #endregion

    double mRotX, mRotY, mRotZ, mProximity, mAttTilt;
    bool mOtherSide, mShowTraversals, mHasFixture, mShowFixture;
    Point3 mNcOrigin;
    TrimJobCAM mJobTech;
    OffsetWristToolpath mToolpath;
    TrimFixture mFixture;
}
