namespace Flux.Tests;

public class TrimTests
{
    static bool Same(Vector3 a, Vector3 b) => (a - b).Length < 1e-6;

    /// <summary>A part whose surface model is a flat 100 x 100 square (two triangles), tilted by slope along X</summary>
    static Part SquarePart(double slope = 0)
    {
        var mesh = new Mesh3();
        mesh.Pts.AddRange([new(0, 0, 0), new(100, 0, 100 * slope), new(100, 100, 100 * slope), new(0, 100, 0)]);
        mesh.Tris.AddRange([0, 1, 2, 0, 2, 3]);
        var model = new Model3();
        model.Add(new E3Mesh(mesh));
        return new Part { SurfaceModel = model };
    }

    [Fact]
    public void StanceAlongContourAtLie()
    {
        var path = new StancePath([new(new Point3(0, 0, 0), Vector3.ZAxis), new(new Point3(100, 0, 0), Vector3.ZAxis),
                                   new(new Point3(100, 100, 0), Vector3.XAxis)]);
        var st = path.ComputeStanceAtLie(0.25);
        Assert.True(st.Point.EQ(new Point3(50, 0, 0)));
        Assert.True(Same(path.ComputeTangentAtLie(0.25), Vector3.XAxis));
        Assert.True(Same(path.ComputeTangentAtLie(0.5), new Vector3(1, 1, 0).Normalized()));   // corner: mean direction
        Assert.True(Same(path.ComputeStanceAtLie(0.75).Vector, new Vector3(1, 0, 1).Normalized()));

        // the square part's trim contour: one outer loop of 400 mm, attitudes up
        var tech = SquarePart().TrimTech;
        var contour = Assert.Single(tech.TrimJobTech.Subparts.Single().Contours);
        Assert.True(contour.IsOuter);
        Assert.Equal(400, contour.Length, 6);
        Assert.True(Same(contour.CreateStancePath().ComputeStanceAtLie(0.1).Vector, Vector3.ZAxis));

        // the jogger along a tilted contour: the wrist on the branch nearest the swivel given (its Lie's TrimSim.Stop is WPF)
        var tilted = SquarePart(0.1).TrimTech;
        var jogger = CoreJobTests.New("StancePathJogger", tilted, tilted.TrimJobTech.Subparts[0].Contours[0].CreateStancePath(), 3.0);
        var posture = (PostureInfo)CoreJobTests.Call(jogger, "GetPostureAtLie", 0.5);
        Assert.True(Math.Abs(TrimUtil.NormalizedSwivel(posture.Pose.Swivel - 3)) <= Math.PI / 2);
    }

    [Fact]
    public void TiltWithinAndPastLimits()
    {
        var contour = SquarePart().TrimTech.TrimJobTech.Subparts[0].Contours[0];
        var peg = new StancePeg(contour, 0.125) { Tilt = 10.0.D2R() };
        contour.Pegs.Add(peg);
        Assert.Equal(10.0.D2R(), peg.ReconstructStance().Vector.AngleTo(Vector3.ZAxis), 9);
        Assert.Equal(10.0.D2R(), contour.CreateStancePath().ComputeStanceAtLie(0.125).Vector.AngleTo(Vector3.ZAxis), 6);
        Assert.Equal(0, contour.CreateStancePath().ComputeStanceAtLie(0.5).Vector.AngleTo(Vector3.ZAxis), 9);   // faded out

        peg.Tilt = 80.0.D2R();   // past the limit: held at the largest tilt
        Assert.Equal(TrimTech.MaxStanceTilt, peg.ReconstructStance().Vector.AngleTo(Vector3.ZAxis), 9);

        var mc = new TrimMachine();
        Assert.True(mc.IsWithinLimits(mc.Home, new WristPose(0, 100.0.D2R())));
        Assert.False(mc.IsWithinLimits(mc.Home, new WristPose(0, 140.0.D2R())));
    }

    [Fact]
    public void TrimView_PicksTheCutAndThePegsOfEachContour()
    {
        var tech = SquarePart().TrimTech;     // a part given its surface model (Teach, a 3D import) has the trim views
        var contour = tech.TrimJobTech.Subparts[0].Contours[0];
        var vm = new TrimTechVM(tech);
        var objs = Enumerable.Range(0, 99).Select(vm.GetChildVM).TakeWhile(a => a != null).Select(a => a.Obj).ToList();
        Assert.Contains(contour.Cut, objs);                                   // the cut's panel (approach, entry, jog)
        Assert.Equal(400 + contour.Cut.ApproachLength, tech.OffsetWristToolpath.ComputeLength(contour.Cut), 6);
        var pegs = objs.OfType<StancePeg>().ToList();                         // the stance pegs' panels, one at each corner
        Assert.Equal([0, 0.25, 0.5, 0.75], pegs.Select(a => Math.Round(a.Lie, 9)));
        pegs[1].Tilt = 10.0.D2R();                                            // the panel's tilt: the cut's stances lean there
        Assert.Equal(10.0.D2R(), contour.CreateStancePath().ComputeStanceAtLie(0.25).Vector.AngleTo(Vector3.ZAxis), 6);
        tech.UpdateMountXfm(0, 0, Math.PI / 2);                               // the peg stays on the contour as mounted anew
        Assert.True(pegs[1].CS.Org.EQ(contour.CreateBasePath().ComputeStanceAtLie(0.25).Point));
        contour.IsSkipped = true;
        vm = new TrimTechVM(tech);
        objs = Enumerable.Range(0, 99).Select(vm.GetChildVM).TakeWhile(a => a != null).Select(a => a.Obj).ToList();
        Assert.Contains(contour, objs);                                       // a skipped contour, to take it back
        Assert.Empty(objs.OfType<StancePeg>());
    }

    [Theory]
    [InlineData(0.3, -0.4, 0.866, 0)]
    [InlineData(-0.5, 0.1, 0.2, 3)]
    public void OffsetWristInverseKinematicsRoundTrip(double x, double y, double z, double refSwivel)
    {
        var w = new OffsetWristXform(120, 90, 180);
        var att = new Vector3(x, y, z).Normalized();
        var (c, s) = w.ComputeWristPosture(att, refSwivel);
        var pose = new WristPose(c, s);
        Assert.True(Same(w.Attitude(pose), att));
        Assert.True(Math.Abs(TrimUtil.NormalizedSwivel(c - refSwivel)) <= Math.PI / 2);   // the branch nearest the reference
        var tcp = new Point3(500, 400, 100);
        var m = w.MachinePoint(tcp, pose);
        Assert.True(w.Tip(m, pose).EQ(tcp));
        Assert.Equal(180, w.SwingPivot(m, pose).DistTo(tcp), 6);   // the nozzle length
        Assert.True(Same((w.SwingPivot(m, pose) - tcp).Normalized(), att));
    }

    [Fact]
    public void FixturePlatesCutFromPart()
    {
        var tech = SquarePart(0.1).TrimTech;
        tech.HasFixture = true;
        var glob = (Glob)Activator.CreateInstance(typeof(Part).Assembly.GetType("Flux.TrimTechGlob", true), [tech]);
        var show = CoreJobTests.Panel(glob).OfType<GCheckBox>().Single(a => a.Name == "Show Fixture");
        Assert.Equal(false, show.Value);                                     // the panel's box: the fixture not shown yet
        var f = tech.Fixture;
        Assert.Equal(4, f.CountPlateX);
        Assert.Equal(4, f.CountPlateY);
        double zb = f.MountBound.ZMin - f.MountOffset;
        Assert.Equal(tech.Settings.MountOffset, f.MountBound.ZMin, 6);   // the part's lowest point MountOffset over the base
        // a plate along X rises with the part: its top at the far end 10 mm higher than at the near end
        var pl = f.Plates.First(a => a.AlongX).Contours[0];
        var top = pl.Nodes.Where(p => p.Y > zb + 75).ToList();
        Assert.Equal(10, top.Max(p => p.Y) - top.Min(p => p.Y), 1);
        // a slot from the top down to mid height at each of the 4 crossings (two nodes at the slot's floor)
        Assert.Equal(f.CountPlateY * 2, pl.Nodes.Count(p => p.Y > zb + 1 && p.Y < zb + 75));
        Assert.Single(f.CreateFixtureDwg(0, false).E2Plines);
        Assert.Equal(1 + 4 + 4 * 5, f.EmitBasePlateDwg().E2Plines.Count());   // outline, whole X plates, Y plates in 5 stretches
        tech.Owner.Settings.Trim.PlatesAlongX = 5;   // the fixture panel's settings are the part's
        tech.DirtyFixture();
        Assert.Equal(5, tech.Fixture.CountPlateX);
    }

    [Fact]
    public void TransferSequencingOfTwoStages()
    {
        var cell = new TransferCell("T") { Robot2 = Robot.Load("AB07-R"), Robot1Max = 1000 };
        var table = new Bound3(0, 0, 0, 400, 300, 800);
        TTComponent Comp(string name, double x) => new(cell, name, TransferPos.EKind.Shelf, table, new CoordSystem(new Point3(x, 0, 0)));
        var tech = new TransferTech(null, cell);
        tech.AddSequence(Comp("in", 0), null);
        Assert.Empty(tech.Stages);
        tech.AddSequence(Comp("mid", 500), null);
        var held = tech.IStages;                    // the list the navigator holds: kept till a click changes the stages
        Assert.True(held == tech.IStages);
        tech.AddSequence(Comp("out", 2000), null);
        Assert.True(held != tech.IStages && tech.IStages == tech.IStages);
        Assert.Equal(2, tech.Stages.Length);
        Assert.Equal(TransferStage.EKind.Pickup, tech.Stages[0].Kind);
        Assert.Equal(TransferStage.EKind.Robot, tech.Stages[1].Kind);
        Assert.False(tech.Stages[0].UseRobot2);   // within robot 1's span
        Assert.True(tech.Stages[1].UseRobot2);    // past it
        Assert.False(tech.SetSequence([tech.Stages[1], tech.Stages[0]], true));
        tech.GenerateCode();
        Assert.Contains("X2200 Y150 Z800", tech.Code);   // the middle of the last table, on the floor
        tech.Stages[1].Goto(EBPhase.Release, 0.5);
        Assert.Equal(new SFrame(1, 4, 0.5), tech.Frame);
    }

    [Fact]
    public void TransferRobotPoseFollowsThePart()
    {
        var cell = new TransferCell("T") { Robot2 = Robot.Load("AB07-R"), Robot1Max = 1000, Robot2Min = 1000 };
        var table = new Bound3(0, 0, 0, 400, 300, 800);
        TTComponent Comp(double x, double y) => new(cell, "c", TransferPos.EKind.Shelf, table, new CoordSystem(new Point3(x, y, 0)));
        var tech = new TransferTech(null, cell);
        tech.AddSequence(Comp(0, 0), null);
        tech.AddSequence(Comp(3000, 2500), null);   // robot 2's; out of its 1800 mm reach while over the table
        tech.Stages[0].Goto(EBPhase.PickupLeaveReady, 0.25);   // lifted, a quarter way: the carriage held at its span's end
        Assert.Equal(new TransferRobotPose(1000, new(950, 775, 800 + TransferTech.LiftHeight), true), tech.GetRobotPose(1));
        Assert.Equal(-1500, tech.GetRobotPose(0).TrackX);   // robot 1 rests mid-span (-4000..1000)
        tech.Stages[0].Goto(EBPhase.Release, 1);
        var p = tech.GetRobotPose(1);
        Assert.Equal((3200, 2650, 800), (p.Tip.X, p.Tip.Y, p.Tip.Z));   // lowered onto the table's middle
        Assert.Equal(3200, p.TrackX);
        Assert.False(p.InReach);
    }
}
