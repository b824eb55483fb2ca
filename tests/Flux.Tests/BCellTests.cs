using System.Reflection;

namespace Flux.Tests;

public class BCellTests
{
    static readonly BRobotArm Arm = BRobotArm.Default;

    // the U channel from a 200x100x2 blank (bends up 90° at 30 and 70) on a brake served by a robot (HasRobot set
    // here; the shipped robotic brake reads it from its settings); a bend at -y is bent down at y
    static BendTech RoboticU(double x = 200, double y = 100, double t = 2, params double[] bends)
        => U(new BendMachine { SHDict = new() { [SH.TableLength] = 3000f }, HasRobot = true,
            Inventory = BToolLibrary.Parse(["punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2,50x1,20x2,10x1",
                                            "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2,50x1,20x2,10x1"]) }, x, y, t, bends);

    // the same on the shipped robotic brake (mc 3) and its standard cell
    static BendTech ShippedU(double x = 200, double y = 100, double t = 2, params double[] bends)
    {
        MCIndex.Reload();
        return U((BendMachine)Machine.Get("3"), x, y, t, bends);
    }

    static BendTech U(BendMachine bm, double x, double y, double t, double[] bends)
        => U(bm, Pline.MakeRectangle(0, 0, x, y), t, bends.Length == 0 && y == 100 ? [30.0, 70] : bends);

    static BendTech U(BendMachine bm, Pline blank, double t, double[] bends, params Pline[] holes)
    {
        var dwg = new Drawing2();
        foreach (var pl in holes.Prepend(blank)) dwg.Add(pl);
        foreach (var b in bends)
            dwg.Entities.Add(new E2Bendline([new Point2(0, Math.Abs(b)), new Point2(blank.Bound.XMax, Math.Abs(b))], Math.CopySign(Math.PI / 2, b), 2, t) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = t, MatlName = "Steel" };
        part.DoFoldTo3D();
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, bm));
        return part.BendTech;
    }

    [Fact]
    public void Cell_StagesPlayAroundTheBends()
    {
        var tech = RoboticU();
        var cell = tech.Cell;
        Assert.Equal(["P", "1", "2", "D"], tech.Stages.Select(a => a.NavTag));
        tech.SimOp = tech.Ops[1];                                             // the bend's place among the stages
        Assert.Equal(2, tech.Frame.Stage);
        Assert.True(tech.SimulateTo(tech.SimStage, EBPhase.Bend, 1));
        var pose = tech.PoseAt(tech.Frame);
        Assert.Equal(Math.PI / 2, pose.Angles[0], 9);                         // the first bend made, the second bending
        Assert.Equal(tech.Ops[1].Angle + tech.Ops[1].Springback, pose.Angles[1], 9);
        var rg = cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);   // the stages follow the cell's
        Assert.Equal(["P", "1", "R1", "2", "D"], tech.IStages.Cast<IBSimStage>().Select(a => a.NavTag));
        tech.Frame = new SFrame(rg);
        Assert.Equal([Math.PI / 2, 0], tech.PoseAt(tech.Frame).Angles);        // at the regrip: the first bend made
        Assert.Equal(tech.Ops[1].OpenStroke, tech.PoseAt(tech.Frame).Opening); // the ram open as the next bend begins
    }

    [Fact]
    public void Cell_BendStepHoldsThePartAtTheGripperTip()
    {
        var tech = RoboticU();
        var op = tech.Ops[0];
        Assert.True(tech.SimulateTo(op, EBPhase.Bend, 1));
        var pose = tech.SimStep.RobotPose(1);
        Assert.NotNull(pose);
        Assert.False(pose.IsIKBroken());
        // the hold (the flat's centre, on the web's top face) posed with the web as the bend has gone
        var web = tech.Model.Planes.First(a => a.TrueShape[0].QContains(new Point2(100, 50)));
        var xfm = tech.SimPoseSheet[web].XfmToMC * Matrix3.Translation(new Vector3(0, 0, op.DieHeight));   // on the die, as the scene shows it
        var tip = new Point3(100, 50, 2) * xfm;
        var into = -Vector3.ZAxis * xfm;                                      // the gripper points into the top face
        Assert.True((tip - into * Arm.ToolLength).DistTo(pose.WristPt) < 1e-6);
        // the part's frame as held: the web's handle, the gripper on its middle (the flat's centre), on its top face
        var hold = pose.TipCS.Org - pose.HoldingCS.Org;
        Assert.Equal(2, hold.Length, 6);
        // the robot holds the sheet through every step of the bends, from the flat laid in the die on
        Assert.All(tech.Ops.SelectMany(a => ((IBSimStage)a).Steps), s => Assert.False(s.RobotPose(0).IsIKBroken() || s.RobotPose(1).IsIKBroken()));
    }

    [Fact]
    public void Pickup_ReleasesFromTheStackWithinTheRail()
    {
        var tech = RoboticU();
        var pickup = tech.Cell.Pickup;
        // the pickup panel offers to grip the other face only while the wrist points up at the release
        Assert.False(pickup.GetStep(EBPhase.Release).RobotPose(1).WristUp);
        // from the home pose the arm turns to the pallet's side: every pickup pose within the rail and the axes
        Assert.All(pickup.Steps, s => Assert.False(s.RobotPose(1).AnyOvertravel));
        Assert.Equal((EBCStatus)0, pickup.CState & EBCStatus.Overtravel);
        // the gripper panel's X/Y: the tip from the middle of the plane held (the hold on the web's, the flat's centre)
        var p = pickup.GetStep(EBPhase.PkpClosing).RobotPose(1);
        Assert.Equal(0, (p.TipCS.Org - p.HoldingCS.Org).X, 6);
        Assert.Equal(0, (p.TipCS.Org - p.HoldingCS.Org).Y, 6);
        pickup.GripperHoldXfm *= Matrix3.Translation(p.GetGripperAdjustDir(Vector3.YAxis) * 10);   // Y set to 10, as the panel
        pickup.Dirty();
        p = pickup.GetStep(EBPhase.PkpClosing).RobotPose(1);
        Assert.Equal(10, (p.TipCS.Org - p.HoldingCS.Org).Y, 6);
    }

    [Fact]
    public void GripConfig_StartsAtTheGrippersAndFollowsANewOne()
    {
        var tech = RoboticU();
        var cell = tech.Cell;
        var pickup = tech.Cell.Pickup;
        var g = (BCupGrip)cell.Gripper;
        var cfg = (BCupGripConfig)pickup.GripConfig;
        Assert.Equal(g.NCups, cfg.CupState.Length);
        Assert.Equal(180 + 40, cfg.FPBound.XMax, 6);                          // the rims of its 4 columns of cups 80 on 120
        pickup.GripConfig = cfg.WithCupState([.. cfg.CupState.Select((_, i) => i % 2)]);   // a setting chosen stays
        Assert.Equal(1, ((BCupGripConfig)pickup.GripConfig).CupState[1]);
        Assert.Equal(0, ((BCupGripConfig)pickup.GripConfig).CupState[0]);
        cell.Gripper = BCupGrip.MakeGrid("G", 1, 2, 100, 1);                 // a new gripper: its own setting
        Assert.Equal([1, 1], ((BCupGripConfig)pickup.GripConfig).CupState);
        var rg = cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        Assert.Same(cell.Gripper, ((BCupGripConfig)rg.GripConfig).Gripper);
    }

    [Theory]
    [InlineData(0, 90, 45, -135, 0)]
    [InlineData(-800, 60, 20, -60, 30)]
    [InlineData(500, 120, -30, 80, -45)]
    public void Kinematics_RoundTrip_KeepsAnchorBranch(double x, double a, double b, double c, double d)
    {
        var pose = new BRobotPose(Arm, x, a, b, c, d);
        var back = pose.WithTipCS(pose.TipCS);     // the pose is its own anchor
        Assert.False(back.IsIKBroken());
        for (int i = 0; i < 5; i++) Assert.Equal(pose.Axes[i], back.Axes[i], 6);
        // a frame 100 mm further along X is reached by the rail alone, on the same branch
        var moved = pose.WithWCS(pose.WristCS.WithOrg(pose.WristPt + Vector3.XAxis * 100));
        Assert.Equal(x + 100, moved.Axes[0], 6);
        for (int i = 1; i < 5; i++) Assert.Equal(pose.Axes[i], moved.Axes[i], 6);
    }

    [Fact]
    public void Kinematics_OvertravelAndOutOfReach()
    {
        var home = new BRobotPose(Arm, 0, 90, 45, -135, 0);
        Assert.False(home.AnyOvertravel);
        Assert.True(home.WithAxes([3000, 90, 45, -135, 0]).AnyOvertravel);    // past the rail's end
        var far = home.WristCS.WithOrg(home.WristPt + Vector3.ZAxis * 5000);
        Assert.True(home.WithWCS(far).IsIKBroken());
        // joint interpolation halves every axis; the ends are the poses themselves
        var to = home.WithAxes([1000, 60, 30, -90, 20]);
        to.Kinematic = EKinematic.Joint;
        var into = home.Clone();
        var mid = home.Interpolate(to, 0.5, ref into);
        Assert.Equal([500, 75, 37.5, -112.5, 10], mid.Axes.Select(v => Math.Round(v, 6)));
    }

    [Fact]
    public void DepositPlan_RowsLayersGapsAndCorner()
    {
        var plan = new BDepositPlan { Qty = new NPoint3(2, 2, 2), XYGap = new Vector2(10, 20) };
        plan.Parts[0].StartCorner = ECorner.TR;
        var box = new Bound3(-50, -25, 0, 50, 25, 30);    // 100 x 50 x 30
        var floor = new Bound2(0, 0, 400, 300);
        Point3 Corner(int k) => new Point3(box.XMin, box.YMin, box.ZMin) * plan.PartXfm(0, k, box, floor);
        Assert.Equal(8, plan.CParts(0));
        Assert.Equal(new Point3(300, 250, 0), Corner(0));     // top right
        Assert.Equal(new Point3(190, 250, 0), Corner(1));     // along X, 100 + 10 gap
        Assert.Equal(new Point3(300, 180, 0), Corner(2));     // next row, 50 + 20 gap
        Assert.Equal(new Point3(300, 250, 30), Corner(4));    // second layer
        plan.Parts[0].YFirst = true;
        Assert.Equal(new Point3(300, 180, 0), Corner(1));
        Assert.True(plan.Fits(0, box, floor));
        plan.Qty = new NPoint3(4, 1, 1);
        Assert.False(plan.Fits(0, box, floor));              // 4 x 100 + 3 x 10 > 400
    }

    [Fact]
    public void CupGrip_CupsOnlyInsideOutlineAndOffHoles()
    {
        var grip = BCupGrip.MakeGrid("G", 1, 3, 100, 1);     // cups of 60 at x -100, 0, 100
        var outline = new Pline([new(0, 0), new(250, 0), new(250, 100), new(0, 100)]) { IsClosed = true };
        var hold = Matrix3.Translation(new Vector3(100, 50, 0));   // cups at x 0, 100, 200
        Assert.Equal([1, 2], grip.CupsOnPart(hold, outline));       // the cup at x 0 hangs over the edge
        var hole = new Pline([new(190, 40), new(210, 40), new(210, 60), new(190, 60)]) { IsClosed = true };
        Assert.Equal([1], grip.CupsOnPart(hold, outline, [hole]));
        Assert.Equal([0, 2], grip.GetLeakyCups(hold, outline, [hole], null));
        var off = grip.DefaultConfig.WithCupState([0, 1, 0]);
        Assert.Equal(BSuctionCup.All[1].HoldForce / 9.81 / 2, grip.GetPayload(off), 9);
    }

    [Fact]
    public void RegripStation_FitsWidthThenNearestSled()
    {
        BRegripStn a = new("A", new(-1500, -900, 0), new(-500, 500), new(20, 400)),
                   b = new("B", new(1000, -900, 0), new(-500, 500), new(20, 400)),
                   wide = new("W", new(2000, -900, 0), new(-500, 500), new(300, 1500));
        Assert.Same(b, BRegripStn.Choose([a, b, wide], 200, 600));
        Assert.Same(a, BRegripStn.Choose([a, b, wide], 200, -600));
        Assert.Same(wide, BRegripStn.Choose([a, b, wide], 800, -600));
        Assert.Null(BRegripStn.Choose([a, b], 800, 0));
    }

    [Fact]
    public void Waypoints_InsertRemoveKeepAnchorOrder()
    {
        var pose = new BRobotPose(Arm, 0, 90, 45, -135, 0);
        var set = new BWaypoints();
        var w1 = set.Insert(EBPhase.Pick, new BWaypoint(EBPhase.Pick, pose));
        var w2 = set.Insert(EBPhase.Pick, new BWaypoint(EBPhase.Pick, pose));      // right after Pick: before w1
        var w3 = set.Insert(w1.Phase, new BWaypoint(EBPhase.Pick, pose));          // after w1
        var w4 = set.Insert(EBPhase.Pickup, new BWaypoint(EBPhase.Pickup, pose));
        EBPhase[] bases = [EBPhase.Pick, EBPhase.Pickup, EBPhase.PkpFinish];
        Assert.Equal([EBPhase.Pick, w2.Phase, w1.Phase, w3.Phase, EBPhase.Pickup, w4.Phase, EBPhase.PkpFinish], set.Order(bases));
        Assert.All([w1, w2, w3], w => Assert.Equal(EBPhase.Pick, w.Anchor));
        Assert.True(set.RemoveWaypoint(w2.Phase));
        Assert.Equal([1, 2], new[] { w1.Delta, w3.Delta });
        Assert.Equal([EBPhase.Pick, w1.Phase, w3.Phase, EBPhase.Pickup, w4.Phase, EBPhase.PkpFinish], set.Order(bases));
    }
    [Fact]
    public void SensorPair_FlangeAndRangeByStrength()
    {
        var sp = new BSensorPair("S", 40);
        Assert.Equal(20 / Math.Sin(Math.PI / 4) + 10, sp.GetFlange(90), 9);   // touches 20 out, disk sits whole
        Assert.Equal(30, sp.GetFlange(180), 6);                               // flat: 20 + the disk's radius
        Assert.Equal(2, sp.GetRange(Material.Find("Steel", true)).Thickness.Max, 9);
        Assert.Equal(2 * 400.0 / 600, sp.GetRange(Material.Find("Stainless", true)).Thickness.Max, 9);
    }

    [Fact]
    public void Conveyors_AlignedPairCarryPalletInTheMiddle()
    {
        var item = BPalletConveyor.All[0];   // 3000 x 1300 x 400
        BCComponent At(double x, double y) => new(null, item, new CoordSystem(new Point3(x, y, 0)));
        var (ok, lane) = BPalletConveyor.CheckAlignment([At(0, 0), At(0, 1400)]);
        Assert.True(ok);
        Assert.Equal(2700, lane);                                             // across both
        Assert.False(BPalletConveyor.CheckAlignment([At(0, 0), At(50, 1400)]).aligned);
        Assert.Equal(["Euro pallet 1200x800", "Industrial pallet 1200x1000"], BPalletConveyor.GetPossiblePallets(1000).Select(a => a.Name));
        var (_, nw) = BPalletConveyor.CreatePalletOnTop([At(0, 0), At(0, 1400)], BPallet.All[0]);
        Assert.Equal(new Point3(900, 950, 400), nw.CS.Org);                   // centred on 3000 x 2700, on top
    }

    [Fact]
    public void AdjustVector_InItemFrameKeptInPartPlane()
    {
        var box = Matrix3.To(new CoordSystem(new Point3(500, 0, 0), Vector3.YAxis, -Vector3.XAxis));   // turned 90°
        var v = BCellUtil.GetAdjustVector(Matrix3.Identity, box, new Vector3(10, 0, 5));
        Assert.Equal(0, v.X, 9);
        Assert.Equal(-10, v.Y, 9);
        Assert.Equal(0, v.Z, 9);                                              // the lift is dropped
    }
    [Fact]
    public void DepositPlan_BatchAlternationAndStagger()
    {
        var plan = new BDepositPlan { Pattern = EBDeposit.AlternatingBatch, Qty = new NPoint3(2, 2, 1) };
        plan.Parts.Add(new BDepositPlan.Part(plan, CoordSystem.World));
        plan.Parts[0].Batch = 3;
        Assert.Equal([0, 0, 0, 1], plan.Enum().Select(a => a.NDeposit));     // three of part 1, then part 2
        plan.Pattern = EBDeposit.Simple;
        plan.Parts[0].Stagger = new Vector2(15, 5);
        var box = new Bound3(0, 0, 0, 100, 50, 30);
        Assert.Equal(new Point3(15, 75, 0), Point3.Zero * plan.PartXfm(0, 2, box, new Bound2(0, 0, 400, 300)));   // odd row (50 + 20 gap) shifted
    }

    [Fact]
    public void Deposit_RegripPatternPartsAndSeparatorSheets()
    {
        var tech = RoboticU();
        var cell = tech.Cell;
        var plan = cell.DPlan;
        cell.AddRegrip(null, BCRegrip.EFlavor.PostBend, true);                // a regrip before the deposit, not chosen
        Assert.Equal(-1, cell.Deposits[0].RegripId);
        Assert.Null(cell.Deposits[0].Regrip);
        plan.Pattern = EBDeposit.Alternating;                                 // the second part and its deposit
        Assert.Equal(2, plan.Parts.Count);
        Assert.Equal(["P", "1", "2", "R1", "D1", "D2"], tech.Stages.Select(a => a.NavTag));
        plan.Pattern = plan.Pattern;
        Assert.Equal(2, cell.Deposits.Count);
        plan.Pattern = EBDeposit.Simple;
        Assert.Equal(["P", "1", "2", "R1", "D"], tech.Stages.Select(a => a.NavTag));
        // separator sheets: after the part, a sheet picked from its stack and laid on the part
        var d = cell.Deposits[0];
        plan.Parts[0].Separator = true;
        var info = d.SeparatorInfo;
        info.Pallet.Corner = new Point3(-400, -2600, 0);
        info.PickPos = new CoordSystem(new Point3(600, 400, 0));
        Assert.Equal([EBPhase.Pre, EBPhase.OnDock, EBPhase.Opened, EBPhase.End, EBPhase.Stock, EBPhase.Rotate3], d.Steps.Select(a => a.Phase));
        var stock = d.Steps[4].RobotPose(1);
        Assert.False(stock.IsIKBroken());
        Assert.True(stock.TipPt.DistTo(new Point3(200, -2200, -900 + info.Pallet.FloorHeight)) < 1e-6);
        Assert.True(d.Steps[5].RobotPose(1).TipPt.Z > d.Steps[2].RobotPose(1).TipPt.Z);   // the sheet on top of the part
        info.Mode = BSeparatorInfo.EMode.Off;
        Assert.Equal(4, d.Steps.Count);
    }

    [Fact]
    public void FloorComponent_MovingCarriesTheStagesOnIt()
    {
        var tech = RoboticU();
        var pickup = tech.Cell.Pickup;
        var pallet = pickup.Shelf;
        Assert.Equal(new Point3(-2500, -2600, 0), pallet.Corner);            // from the cell's datum
        var tip = pickup.GetStep(EBPhase.Pickup).RobotPose(1).TipPt;
        pallet.Corner += new Vector3(300, 100, 0);
        Assert.Equal(new Point3(-2200, -2500, -900), pallet.CS.Org);
        Assert.Equal(pallet.CS.Org, pallet.Mech.Xfm.ToCS().Org);
        Assert.True((tip + new Vector3(300, 100, 0)).DistTo(pickup.GetStep(EBPhase.Pickup).RobotPose(1).TipPt) < 1e-6);
        var mid = pallet.CS.Org + new Vector3(600, 400, 0);
        var w = pickup.GetStep(EBPhase.Pickup).RobotPose(1).WristPt;
        pallet.NHeading = 180;                                                // turned about its middle (the floor panel's angle)
        Assert.True(new Point3(2 * mid.X - w.X, 2 * mid.Y - w.Y, w.Z).DistTo(pickup.GetStep(EBPhase.Pickup).RobotPose(1).WristPt) < 1e-6);
    }

    [Fact]
    public void Gripper_ChosenByFootprintDesignedOrFlexible()
    {
        // the 200x100 blank: no cup grid fits on it, a jaw gripper does
        var small = RoboticU();
        small.Cell.Computer.AutoTool(false, true);
        Assert.IsType<BJawGrip>(small.Cell.Gripper);
        // the 1000x600x10 blank: the designed grid is named for the part, and the cell takes it
        var tech = RoboticU(1000, 600, 10, 100, 500);
        var gt = new GripperTool(tech.Owner, EBGripperType.Auto, "SAXM", null, true, "Designed", false, "");
        gt.Get();
        tech.Owner.Info.Dict["GRIPPER"] = tech.Cell.GripperBC.Config ?? gt.Gripper.Name;     // as the gripper-tool panel
        tech.Cell = null;
        BendTooler.Process(tech);
        Assert.Equal("Designed SAXM 2x4", tech.Cell.Gripper.Name);
        Assert.Equal((EBCStatus)0, tech.Cell.Pickup.CState);
        Assert.Equal(["SAXM", "SAB", "SAF"], BSuctionCup.All.Select(a => new string([.. a.Name.TakeWhile(char.IsLetter)])).Distinct());
        // a flexible gripper: its cups follow the arms' settings
        var cell = tech.Cell;
        cell.Gripper = cell.Computer.GetGrippers().OfType<BGripperM>().Single();
        var args = cell.GripperBC.Args.ToArray();
        args[0] = -500;
        args[4] = 250;
        cell.GripperBC.Args = args;
        Assert.Equal(new Point2(-500, 250), ((BCupGrip)cell.Gripper).Cups[0].Pos);
        Assert.Equal(new Point3(-500, 250, 0), cell.GripperBC.Mech.FindChild("CUP:0").Xfm.ToCS().Org);
    }

    [Fact]
    public void SensorDisks_PickedForTheirPanel()
    {
        var tech = ShippedU();
        var op = tech.Ops[0];
        var mount = op.PunchMounts[0];
        mount.SensorPair = new BSensorPair("S", 40);                        // the angle sensor's pair chosen for the punch
        tech.Settings.View.ShowBRobot = EShading.Off;                       // the robot hidden, the brake in view
        tech.Frame = new SFrame(op);
        var scene = new Scene(new BendTechVM(tech), tech.Bound) { Viewpoint = new Viewpoint(0, 90) };
        Lux.SetViewport(800, 600);
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        try
        {
            var px = Lux.WorldToPixel(new Point3(mount.XSpan.Mid, -20, op.DieHeight + 10));   // the front disk, from the front
            GLMouse.ButtonDown(false, px);
            GLMouse.ButtonUp(false, px);
            var disk = Assert.IsType<SensorDiskProxy>(BHub.SelectionFilter(BHub.Selection));
            Assert.Same(mount, disk.Mount);
            Assert.NotNull(CoreJobTests.New("SensorDiskGlob", disk));
        }
        finally
        {
            Lux.UIScene = null;
            BHub.ClearSelection();
        }
    }

    static Glob Panel(string glob, object obj)
        => (Glob)typeof(Part).Assembly.GetType("Flux." + glob, true).GetMethod("Make", [obj.GetType()]).Invoke(null, [obj]);

    [Fact]
    public void Scene_TheCellsPartsArePickedForTheirPanels()
    {
        // the U channel on the shipped robotic brake at its pickup (a cell stage), in the bending scene BendAgent shows
        var tech = ShippedU();
        var cell = tech.Cell;
        var editor = new PartEditor(tech.Owner);
        typeof(PartEditor).GetField("mSkin", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, EPartView.Bending);
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        var scene = new Scene(new BendTechVM(tech), new Bound3(-3000, -3000, -900, 3000, 500, 1000)) { Viewpoint = Viewpoint.Top };
        Lux.SetViewport(800, 600);
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        object Click(Point3 at)
        {
            var px = Lux.WorldToPixel(at);
            GLMouse.ButtonDown(false, px);
            GLMouse.ButtonUp(false, px);
            return BHub.SelectionFilter(BHub.Selection);
        }
        try
        {
            Assert.True(tech.SimulateTo(cell.Pickup, EBPhase.PkpClosing, 1));
            var drop = cell.Deposits[0].Shelf;                              // the deposit pallet: its floor and pallet panels
            Assert.Same(drop, Click(new Point3(600, 400, 0) * drop.Xfm));
            Assert.NotNull(Panel("BFloorComponentGlob", drop));
            Assert.NotNull(Panel("BPalletGlob", drop));
            Assert.IsType<BRobotRailProxy>(Click(new Point3(2000, cell.Arm.RailY, cell.CellOrigin.Z)));   // the robot: its waypoints
            Assert.NotNull(Panel("BWaypointGlob", new BRobotRailProxy()));
            var tip = tech.SimStep.RobotPose(1).TipCS;                     // the gripper on the blank
            var gripper = cell.GripperBC;
            Assert.Same(gripper, Click(tip.Org));
            Assert.NotNull(Panel("BCupGripGlob", gripper));
            scene.Viewpoint = new Viewpoint(0, 90);                         // from the side, between its plate and the blank: a cup
            var cup = Assert.IsType<BSuctionCupProxy>(Click(Point3.Zero * gripper.Mech.FindChild("CUP:4").Xfm * Matrix3.To(tip) - tip.VecZ * 30));
            Assert.Same(gripper, cup.Component);
            Assert.NotNull(Panel("BCupGripCupsGlob", cup));
            var edit = CoreJobTests.Panel(Panel("BCPickupGlob", cell.Pickup)).OfType<GNavigate>().Single(a => a.Tag == EGTag.EditGripper);
            edit.Action();                                                  // the pickup panel's link to the gripper
            Assert.Same(gripper, BHub.Selection);
            tech.Frame = new SFrame(tech.Ops[0]);                          // the robot at the brake: the next blank, its pictures
            scene.Viewpoint = Viewpoint.Top;
            Assert.IsType<BCameraProxy>(Click(new Point3(100, 50, 2) * cell.Pickup.PartXfm));
            Assert.NotNull(Panel("BMCameraGlob", new BCameraProxy()));
        }
        finally
        {
            Lux.UIScene = null;
            BHub.ClearSelection();
            typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null);
        }
    }

    [Fact]
    public void Deposit_GripsTheBentPartWhereItIsHeld()
    {
        // the 600x300 channel lies on a flange as modelled: the hold on its web is found on the part on the stack
        var tech = ShippedU(600, 300, 3, 100, 200);
        var d = tech.Cell.Deposits[0];
        Assert.Equal((EBCStatus)0, d.CState & (EBCStatus.Unreachable | EBCStatus.Overtravel));
    }

    [Fact]
    public void Regrip_WithoutRegrippingHoldsOnAndPlays()
    {
        var tech = ShippedU();
        var rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        rg.Flavor = BCRegrip.EFlavor.NoRegrip;                              // as the regrip panel's method choice
        rg.Dirty();
        tech.Frame = new SFrame(rg, EBPhase.Regrip, 0.5);
        var before = ((IBSimStage)tech.Ops[0]).Steps[^1].RobotPose(1);
        Assert.Equal(before.Axes, tech.SimStep.RobotPose(1).Axes);
        Assert.Same(tech.Cell.Pickup.GripperHoldXfm, tech.SimStep.RobotPose(1).Hold);
    }

    [Fact]
    public void Regrip_AtTheClampGripsThePartInTheBrake()
    {
        var tech = ShippedU();                                              // the bend panel's "Add regrip" at the clamp
        IBSimStage rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Clamp, true), bend = tech.Ops[1];
        var at = bend.Steps[0].RobotPose(0).TipPt;                          // the hold on the part laid in for bend 2
        Assert.Equal(0, rg[EBPhase.Regrip].RobotPose(1).TipPt.DistTo(at), 6);   // (was at the station, 1489 mm off)
        Assert.Equal(0, rg[EBPhase.ClosedC].RobotPose(1).TipPt.DistTo(at), 6);
        IBSimStage post = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.PostBend, true), bend1 = tech.Ops[0];   // where bend 1 left it
        Assert.Equal(0, post[EBPhase.Regrip].RobotPose(1).TipPt.DistTo(bend1.Steps[^1].RobotPose(1).TipPt), 6);
    }

    [Fact]
    public void DepositPanel_ItsPartPageAndAddingARegrip()
    {
        var tech = ShippedU();
        var d = tech.Cell.Deposits[0];
        Assert.Equal(new NPoint3(5, 12, 10), tech.Cell.DPlan.Qty);          // the plan fitted to the Euro pallet
        Hub.PickingForTooltip = true;                                       // (its page's simulation slider is WPF's)
        Glob panel;
        try { panel = Panel("BDepositGlob", d); }
        finally { Hub.PickingForTooltip = false; }
        var set = new List<GElement>();                                     // the part page, from the stack's floor print,
        Assert.IsType<FileNotFoundException>(Record.Exception(() => panel.GetUI(panel.TempSet = set)));   // then WPF's ranges
        Assert.Contains(set, a => a.Tag == EGTag.Height);
        var add = (string)panel.GetType().GetField("mAdd", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var name = panel.GetType().GetProperty("RegripName", BindingFlags.Instance | BindingFlags.NonPublic);
        var wpf = Assert.Throws<TargetInvocationException>(() => name.SetValue(panel, add));   // the regrip row's "Add"; then
        Assert.IsType<FileNotFoundException>(wpf.InnerException);                              // the panel's refresh (WPF)
        Assert.NotNull(d.Regrip);
        Assert.Equal(["P", "1", "2", "R1", "D"], tech.Stages.Select(a => a.NavTag));
    }

    [Fact]
    public void DepositPanel_TheSelectionFollowsTheSimulatedStage()
    {
        var tech = ShippedU();
        Hub.PickingForTooltip = true;                                       // (its page's simulation slider is WPF's)
        Glob panel;
        try { panel = Panel("BDepositGlob", tech.Cell.Deposits[0]); }
        finally { Hub.PickingForTooltip = false; }
        tech.Frame = new SFrame(tech.Cell.Deposits[0]);
        CoreJobTests.Call(panel, "OnAttach");
        try
        {
            tech.Frame = new SFrame(tech.Ops[1]);                           // the navigator's previous stage: bend 2
            Assert.Same(tech.Ops[1], BHub.Selection);
        }
        finally { CoreJobTests.Call(panel, "OnDetach"); BHub.ClearSelection(); }
    }

    [Fact]
    public void Regrip_AtTheStationTurnsTheWristWithinItsLimits()
    {
        var tech = ShippedU();                                              // bend 1 leaves the wrist (D) at -313
        BA.Testing = true;                                                  // the bend panel's "Add regrip" (at the station)
        try { Assert.True(BendOpGlob.AddRegrip(tech.Ops[1])); }
        finally { BA.Testing = false; }
        Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).AnyOvertravel));
    }

    [Fact]
    public void GripperPanel_TypedShiftReadsBack()
    {
        var tech = ShippedU();
        var rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        IBSimStage deposit = tech.Cell.Deposits[0];
        Assert.NotNull(deposit.Steps[^1].RobotPose(1).Hold);                 // posed with the regrip's hold
        foreach (IBSimStage stage in new IBSimStage[] { tech.Cell.Pickup, rg })   // the gripper's panel at the pickup, the regrip
        {
            tech.Frame = new SFrame(stage);
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            var y = panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
            y.SetValue(panel, 10.0);                                        // Y typed 10 (was 0), on the same plane
            Assert.Equal(10.0, y.GetValue(panel));
        }
        Assert.Equal(rg.GripperHoldXfm, deposit.Steps[^1].RobotPose(1).Hold); // the deposit posed anew with the hold typed
    }

    [Fact]
    public void GripperPanel_TurnGripperAtABendTurnsTheRobotsTipAndBack()
    {
        var tech = ShippedU();
        var op = tech.Ops[0];
        CoordSystem Tip() { Assert.True(tech.SimulateTo(op, EBPhase.Bend, 1)); return tech.SimStep.RobotPose(1).TipCS; }
        var tip = Tip();
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);             // the gripper's panel at the bend: Turn gripper
        foreach (var sign in new[] { -1, 1 })                               // (its button is gated by Experimental.CanTurnGripper)
        {
            CoreJobTests.Call(panel, "TurnGripper");
            var now = Tip();                                                // turned half a turn about the tip's Z, then back
            Assert.True(now.Org.DistTo(tip.Org) < 1e-6 && (now.VecX - sign * tip.VecX).Length < 1e-6, $"{now}");
        }
    }

    [Fact]
    public void RegripPanel_GripOtherSideTurnsTheHoldToTheOtherFace()
    {
        // the 600x300x3 U with a station regrip before bend 2: the cup panel's Advanced "Grip other side" (the panel's
        // buttons are WPF's), pressed twice: held from below, the station out of reach; then as it was
        var tech = ShippedU(600, 300, 3, 100, 200);
        var rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        tech.Frame = new SFrame(rg);
        var hold = rg.GripperHoldXfm.ToCS();
        foreach (var (org, z, x, unreachable) in new[] { (hold.Org with { Z = 0 }, Vector3.ZAxis, hold.VecX, true), (hold.Org, hold.VecZ, hold.VecX, false) })
        {
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            panel.GetType().GetMethod("GripOtherSide", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, []);
            var cs = rg.GripperHoldXfm.ToCS();
            Assert.True(cs.Org.DistTo(org) < 1e-6 && (cs.VecZ - z).Length < 1e-6 && (cs.VecX - x).Length < 1e-6, $"{cs}");
            Assert.Equal(unreachable, (rg.CState & EBCStatus.Unreachable) != 0);
        }
    }

    [Fact]
    public void CupGripperPanel_CopyForwardCopiesTheHoldToTheLaterRegrips()
    {
        // machine 3's 1500x800x3 plate bent up at 200, 400 and 600 held by MultigripperM, station regrips before bends 2
        // and 3: R1's hold Y typed 10 on the cup panel, then its "Copy the grip position to the next bends" (its button
        // is WPF's) at R1, and again at bend 2 (held as R1 holds) after Y 20 typed at R1
        var tech = ShippedU(1500, 800, 3, 200, 400, 600);
        var cell = tech.Cell;
        cell.Gripper = cell.Computer.GetGrippers().OfType<BGripperM>().Single();
        var (r1, r2) = (cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true), cell.AddRegrip(tech.Ops[2], BCRegrip.EFlavor.Station, true));
        Assert.Same(r1.GripperPlane, r2.GripperPlane);
        foreach (var (y, at) in new (double, IBSimStage)[] { (10, r1), (20, tech.Ops[1]) })
        {
            tech.Frame = new SFrame(r1);
            var grip = Panel("BCupGripGlob", cell.GripperBC);
            grip.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grip, y);
            tech.Frame = new SFrame(at);
            grip = Panel("BCupGripGlob", cell.GripperBC);
            grip.GetType().GetMethod("CopyGripPos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grip, []);   // (threw)
            var (o1, o2) = (r1.GripperHoldXfm.ToCS().Org, r2.GripperHoldXfm.ToCS().Org);
            Assert.Equal((o1.X, o1.Y), (o2.X, o2.Y));
        }
    }

    [Fact]
    public void GripperPanel_AHoldOffAnyPlaneGivesBrokenPosesAndOpensAtABend()
    {
        var tech = ShippedU();
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
        var y = panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Throws<TargetInvocationException>(() => y.SetValue(panel, 25.0));   // Y +25 typed at the pickup: the third flange
        y.SetValue(panel, 70 - 86.1);                                      // (the panel refreshed: WPF), then y 70 (from the
                                                                            // third flange's middle, 86.1): bend 2's zone
        Assert.Equal(EBCStatus.NoGrip, tech.Cell.Pickup.CState & EBCStatus.NoGrip);
        Assert.All(tech.Ops.SelectMany(a => ((IBSimStage)a).Steps), s => Assert.True(s.RobotPose(1).IsIKBroken()));
        tech.Frame = new SFrame(tech.Ops[0]);                              // the gripper's panel at a bend draws and reads its Y
        panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
        panel.OnDraw();
        Assert.IsType<double>(y.GetValue(panel));
    }

    [Fact]
    public void CellPanel_ABendsBrokenPosesAreFlaggedAndCounted()
    {
        var tech = ShippedU(600, 300, 3, 100, 200);
        Assert.Equal("bend", Icon(tech));
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
        var y = panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
        y.SetValue(panel, 200 - 251.6);                                     // Y typed at the pickup from the far flange's middle
        Assert.Equal(200, tech.Cell.Pickup.GripperHoldXfm.DY, 0);           // (y 251.6) to y 200: bend 2's zone
        tech.Frame = new SFrame(tech.Ops[0]);                              // the simulation at bend 1: the pickup panel's mask button
        var mask = CoreJobTests.Panel(Panel("BCPickupGlob", tech.Cell.Pickup)).OfType<GButton>().Single(a => a.Tag == EGTag.MaskError);
        Assert.Contains(EBCStatus.Unreachable.XL(), (string)mask.ToolTip);
        Assert.Equal(2, tech.ErrorCount);                                   // both bends counted: the tab's icon
        Assert.Equal("bend-err", Icon(tech));
    }

    // the part's tab in the bending view: its icon
    static string Icon(BendTech tech)
    {
        var editor = new PartEditor(tech.Owner);
        typeof(PartEditor).GetField("mSkin", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, EPartView.Bending);
        return editor.DocIcon;
    }

    [Fact]
    public void CellPanel_APickupOrDepositErrorIsCountedOnThePartsTab()
    {
        // machine 3: the 200x100x2 plate bent up at y 30 (the pickup finds no hold), the 1500x800x3 plate bent at 400
        // with the cup panel's Gripper MultigripperS (the deposit off the pallet), the U with a station regrip (clean)
        var plate = ShippedU(200, 100, 2, 30);
        var big = ShippedU(1500, 800, 3, 400);
        big.Frame = new SFrame(big.Cell.Pickup);
        var g = big.Cell.Computer.GetGrippers().Single(a => a.Name == "MultigripperS");
        Assert.IsType<FileNotFoundException>(Record.Exception(() => typeof(Part).Assembly.GetType("Flux.BCupGripGlob").GetProperty("Gripper", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Panel("BCupGripGlob", big.Cell.GripperBC), g)).InnerException);   // its refresh (WPF)
        var clean = ShippedU();
        clean.Cell.AddRegrip(clean.Ops[1], BCRegrip.EFlavor.Station, true);
        Assert.Equal(EBCStatus.NoGrip, plate.Cell.Pickup.CState & EBCStatus.NoGrip);
        Assert.Equal(EBCStatus.DepositOff, big.Cell.Deposits[0].CState & EBCStatus.DepositOff);
        Assert.Equal((1, 1, 0), (plate.ErrorCount, big.ErrorCount, clean.ErrorCount));
        Assert.Equal(("bend-err", "bend-err", "bend"), (Icon(plate), Icon(big), Icon(clean)));
        plate.Frame = new SFrame(plate.Cell.Pickup);                        // the pickup panel's Mask errors (then its refresh, WPF)
        var mask = CoreJobTests.Panel(Panel("BCPickupGlob", plate.Cell.Pickup)).OfType<GButton>().Single(a => a.Tag == EGTag.MaskError);
        Assert.IsType<FileNotFoundException>(Record.Exception(mask.Action));
        Assert.Equal((0, "bend"), (plate.ErrorCount, Icon(plate)));
    }

    // the deposit panel's regrip row: "Add" (a regrip after the last bend) or another of its choices ("mNone")
    static void PickDepositRegrip(BendTech tech, string choice = "mAdd", int deposit = 0)
        => SetOnDepositPanel(tech, "RegripName", typeof(Part).Assembly.GetType("Flux.BDepositGlob").GetField(choice, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null), deposit);

    // the box around the cell's part placed by m
    static Bound3 Box(BendTech tech, Matrix3 m)
        => new(from x in new[] { tech.Cell.PartBox.XMin, tech.Cell.PartBox.XMax } from y in new[] { tech.Cell.PartBox.YMin, tech.Cell.PartBox.YMax }
               from z in new[] { tech.Cell.PartBox.ZMin, tech.Cell.PartBox.ZMax } select new Point3(x, y, z) * m);

    // a row of the deposit panel set (past its refresh or the rows it then shows, WPF)
    static void SetOnDepositPanel(BendTech tech, string row, object value, int deposit = 0)
    {
        Hub.PickingForTooltip = true;                                       // (its page's simulation slider is WPF's)
        Glob panel;
        try { panel = Panel("BDepositGlob", tech.Cell.Deposits[deposit]); }
        finally { Hub.PickingForTooltip = false; }
        if (Record.Exception(() => panel.GetType().GetProperty(row, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, value)) is { } wpf)
            Assert.IsType<FileNotFoundException>(wpf.InnerException);
    }

    [Fact]
    public void DepositPanel_ItsStackSettingsMoveThePartTheRobotLays()
    {
        // machine 3's 600x300x3 U bent up at y 100 and 200, laid as the stack's last part: the deposit panel's Rows = 2
        // lays it out of the robot's reach, its Simulate = 1 shows the first part; FreezeRest moves no part
        var tech = ShippedU(600, 300, 3, 100, 200);
        IBSimStage d = tech.Cell.Deposits[0];
        var steps = d.Steps;
        SetOnDepositPanel(tech, "FreezeRest", true);
        Assert.Same(steps, d.Steps);
        SetOnDepositPanel(tech, "Rows", 2);
        Assert.Equal((EBCStatus.Unreachable, 1), (d.CState & EBCStatus.Unreachable, tech.ErrorCount));   // (were None, 0)
        SetOnDepositPanel(tech, "SimIndex", 1);
        var tip = d[EBPhase.OnDock].RobotPose(1).TipPt;
        Assert.Equal((-2545.6, -748), (Math.Round(tip.Y, 1), Math.Round(tip.Z, 1)));   // (stayed at the last's, -1932.1, 95.2)
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Alternating);          // D1 and D2; D1's start corner moves D1 only:
        IBSimStage d1 = tech.Cell.Deposits[0], d2 = tech.Cell.Deposits[1];  // D2 then starts where D1 now ends
        Assert.NotEmpty(d2.Steps);
        SetOnDepositPanel(tech, "Corner1", 1);
        Assert.Equal(0, (d2.Steps[0].RobotPose(0).TipPt - d1.Steps[^1].RobotPose(1).TipPt).Length, 6);
    }

    [Fact]
    public void DepositPanel_AlternatingBatchLaysEachPartOnItsOwnLayers()
    {
        // machine 3's 600x300x3 U bent up at y 100 and 200 (1x6x9 on the pallet), the deposit panel's Pattern =
        // AlternatingBatch: D1 lays layers 0, 2, .. 8 (30 parts), D2 layers 1, 3, .. 7 (24); each laid as its last
        var tech = ShippedU(600, 300, 3, 100, 200);
        SetOnDepositPanel(tech, "Pattern", EBDeposit.AlternatingBatch);
        IBSimStage d1 = tech.Cell.Deposits[0], d2 = tech.Cell.Deposits[1];
        (double, double, double) Tip(IBSimStage d) => d[EBPhase.OnDock].RobotPose(1).TipPt is var p ? (Math.Round(p.X, 1), Math.Round(p.Y, 1), Math.Round(p.Z, 1)) : default;
        Assert.Equal(((1600, -1932.1, 95.2), (1600, -1932.1, -10.2)), (Tip(d1), Tip(d2)));   // (D1 at its 27th, D2
        Assert.Equal(0, tech.ErrorCount);                                   // above the stack: 2 errors)
        var wpf = Assert.Throws<TargetInvocationException>(() => Panel("BDepositGlob", tech.Cell.Deposits[1]));
        Assert.IsType<FileNotFoundException>(wpf.InnerException);           // D2's panel shows its last, overall 47 (then
        Assert.Equal(47, tech.Cell.DepositSimIndex);                        // its slider, WPF; threw: no 27th of D2's)
    }

    [Fact]
    public void DepositPanel_ManualLaysEachAddedPartAtEveryPlaceShiftedByItsStagger()
    {
        // machine 3's 600x300x3 U bent up at y 100 and 200 (1x6x9), the deposit panel's Pattern = Manual, then "Add a
        // part by hand" on D1's panel (D2), StaggerX = 600 on D2's: D2 lies beside D1 at each of the 54 places
        var tech = ShippedU(600, 300, 3, 100, 200);
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Manual);
        void Click(string button, int deposit)
        {
            Hub.PickingForTooltip = true;
            Glob panel;
            try { panel = Panel("BDepositGlob", tech.Cell.Deposits[deposit]); }
            finally { Hub.PickingForTooltip = false; }
            panel.GetType().GetMethod(button, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
        }
        Click("AddManual", 0);
        Assert.Same(tech.Cell.Deposits[1], BHub.Selection);
        var wpf = Assert.Throws<TargetInvocationException>(() => Panel("BDepositGlob", tech.Cell.Deposits[1]));
        Assert.IsType<FileNotFoundException>(wpf.InnerException);           // D2's panel opens (then its slider, WPF;
        Assert.Equal(107, tech.Cell.DepositSimIndex);                       // threw: Enum gave D2 no part)
        Assert.Equal([54, 54], tech.Cell.DPlan.Enum().GroupBy(a => a.NDeposit).Select(a => a.Count()));
        Assert.Equal([0, 1, 0, 1], tech.Cell.DPlan.Enum().Take(4).Select(a => a.NDeposit));
        SetOnDepositPanel(tech, "StaggerX", 600.0, 1);
        IBSimStage d1 = tech.Cell.Deposits[0], d2 = tech.Cell.Deposits[1];
        (double, double, double) Tip(IBSimStage d) => d[EBPhase.OnDock].RobotPose(1).TipPt is var p ? (Math.Round(p.X, 1), Math.Round(p.Y, 1), Math.Round(p.Z, 1)) : default;
        Assert.Equal(((1600, -1932.1, 95.2), (2200, -1932.1, 95.2)), (Tip(d1), Tip(d2)));   // (D2 on D1 in even rows)
        SetOnDepositPanel(tech, "SimIndex", 1, 1);
        Assert.Equal((2200, -2545.6, -748), Tip(d2));                       // the first row (was on D1, X 1600)
        Assert.Equal(0, tech.ErrorCount);
        Click("AddManual", 1);                                              // D3, shifted 1200: off the 1200 mm pallet
        Assert.Equal(new Vector2(1200, 0), tech.Cell.DPlan.Parts[2].Stagger);
        Assert.Equal(EBCStatus.DepositOff, ((IBSimStage)tech.Cell.Deposits[2]).CState & EBCStatus.DepositOff);
        Click("RemoveManual", 2);
        Assert.Equal(["P", "1", "2", "D1", "D2"], tech.Stages.Select(a => a.NavTag));
        Assert.Equal(0, tech.ErrorCount);
        Click("RemoveManual", 1);                                           // D1 from the pallet's right, then D2 added
        SetOnDepositPanel(tech, "Corner1", 1);                              // and shifted 600: from the right too
        Click("AddManual", 0);
        SetOnDepositPanel(tech, "StaggerX", 600.0, 1);
        SetOnDepositPanel(tech, "SimIndex", int.MaxValue, 1);
        Assert.Equal(((2200, -1932.1, 95.2), (1600, -1932.1, 95.2)), (Tip(d1), Tip(tech.Cell.Deposits[1])));   // (D2 on D1)
        SetOnDepositPanel(tech, "Yaw", 90.0, 1);                            // D2 turned, in D1's rows: the stack's slots
        SetOnDepositPanel(tech, "SimIndex", 2, 1);                          // are the larger footprint's
        Assert.Equal(Box(tech, tech.Cell.Deposits[0].PartXfm).YMin, Box(tech, tech.Cell.Deposits[1].PartXfm).YMin, 6);   // (D1's 123 apart, D2's 620)
    }

    [Fact]
    public void DepositPanel_StackingByPileFillsEachPlaceUpToTheTopBeforeTheNext()
    {
        // machine 3's 600x300x3 U bent up at y 100 and 200 (1x6x9), the deposit panel's Pattern = Alternating and
        // Stacking = by pile: D1 and D2 go up each pile by turns; then Simple: the 2nd part on the 1st, the 10th beside
        var tech = ShippedU(600, 300, 3, 100, 200);
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Alternating);
        SetOnDepositPanel(tech, "Stacking", 1);
        IBSimStage d1 = tech.Cell.Deposits[0], d2 = tech.Cell.Deposits[1];
        (double, double, double) Tip(IBSimStage d) => d[EBPhase.OnDock].RobotPose(1).TipPt is var p ? (Math.Round(p.X, 1), Math.Round(p.Y, 1), Math.Round(p.Z, 1)) : default;
        Assert.Equal(((1600, -1932.1, -10.2), (1600, -1932.1, 95.2)), (Tip(d1), Tip(d2)));   // the last pile's top two
        Assert.Equal(0, tech.ErrorCount);                                   // (both at (1600, -2300.2, -326.4))
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Simple);
        SetOnDepositPanel(tech, "SimIndex", 2);
        Assert.Equal((1600, -2545.6, -642.6), Tip(tech.Cell.Deposits[0]));  // (the 2nd row's first, (1600, -2422.9, -748))
        SetOnDepositPanel(tech, "SimIndex", 10);
        Assert.Equal((1600, -2422.9, -748), Tip(tech.Cell.Deposits[0]));
        SetOnDepositPanel(tech, "Corner1", 1);                              // from the right, then Alternating: D2 shares
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Alternating);          // D1's piles
        SetOnDepositPanel(tech, "SimIndex", int.MaxValue);
        Assert.Equal((2200, -1932.1, 95.2), Tip(tech.Cell.Deposits[1]));   // (from the left: on nothing, X 1600)
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Inclined);             // by pile, not offered for inclined parts
        SetOnDepositPanel(tech, "SimIndex", 2);                             // nor with sheets, lays them by rows
        Assert.Equal((2200, -2422.9, -748), Tip(tech.Cell.Deposits[0]));
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Simple);
        SetOnDepositPanel(tech, "SepSheet", true);
        SetOnDepositPanel(tech, "SimIndex", 2);
        Assert.Equal((2200, -2422.9, -748), Tip(tech.Cell.Deposits[0]));
    }

    [Fact]
    public void DepositPanel_YawHeightAndPitchTurnLiftAndTiltThePartAsItIsLetGo()
    {
        // machine 3's 600x300x3 U bent up at y 100 and 200, six rows of it on the pallet: the deposit panel's Yaw = 90
        // turns it (the rows no longer fit), Rows = 1, then Height = 40 (5 by default) and Pitch = 10
        var tech = ShippedU(600, 300, 3, 100, 200);
        IBSimStage d = tech.Cell.Deposits[0];
        CoordSystem Tip() => d[EBPhase.OnDock].RobotPose(1).TipCS;
        double z = Tip().Org.Z;
        SetOnDepositPanel(tech, "Yaw", 90.0);                               // (then the rows it shows, WPF)
        Assert.Equal(EBCStatus.DepositOff, d.CState & EBCStatus.DepositOff);   // (fitted, by the unturned footprint)
        SetOnDepositPanel(tech, "Rows", 1);
        Assert.Equal((EBCStatus)0, d.CState & EBCStatus.DepositOff);
        Assert.Equal(1, Tip().VecX.Y, 3);                                   // the tip's X turned from (1, 0, 0)
        SetOnDepositPanel(tech, "Height", 40.0);
        Assert.Equal(z + 35, Tip().Org.Z, 1);                               // (stayed at the place + 5)
        SetOnDepositPanel(tech, "Pitch", 10.0);
        Assert.Equal(Math.Cos(10 * Math.PI / 180), -Tip().VecZ.Z, 3);      // tilted 10° (stayed level)
        SetOnDepositPanel(tech, "Pitch", 120.0);                            // past upright, still let go above its place
        Assert.Equal(40, Box(tech, tech.Cell.Deposits[0].DropXfm).ZMin - Box(tech, tech.Cell.Deposits[0].PartXfm).ZMin, 1);
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Alternating);          // D1 and D2 side by side in the shared rows,
        SetOnDepositPanel(tech, "Columns", 2);                              // D1 unturned and D2 turned: D2 lies clear of D1
        SetOnDepositPanel(tech, "Yaw", 0.0);
        SetOnDepositPanel(tech, "Yaw", 90.0, 1);
        Assert.True(Box(tech, tech.Cell.Deposits[1].PartXfm).XMin > Box(tech, tech.Cell.Deposits[0].PartXfm).XMax);
        SetOnDepositPanel(tech, "Corner1", 1);                              // both from the floor's right: D2, in the slot
        SetOnDepositPanel(tech, "Corner2", 1);                              // beside D1's, lies on the floor at its right side
        Assert.Equal((EBCStatus)0, ((IBSimStage)tech.Cell.Deposits[1]).CState & EBCStatus.DepositOff);   // (20 mm off it)
    }

    [Fact]
    public void DepositPanel_ThePartIsLaidWithTheHoldOfTheLastRegripBeforeIt()
    {
        // machine 3's 600x300x3 U: the deposit panel's regrip row "Add" (R1, after bend 2), then the bend panel's "Add
        // regrip" at the station on bend 2 (R2, before it), then Y -20 typed on R1's cup panel: laid with R1's hold, not R2's
        var tech = ShippedU(600, 300, 3, 100, 200);
        PickDepositRegrip(tech);
        BA.Testing = true;                                                  // (its pick of the regrip's kind is WPF's)
        try { Assert.True(BendOpGlob.AddRegrip(tech.Ops[1])); }
        finally { BA.Testing = false; }
        Assert.Equal(["P", "1", "R2", "2", "R1", "D"], tech.Stages.Select(a => a.NavTag));
        var r1 = tech.Cell.Regrips[0];
        tech.Frame = new SFrame(r1);
        var grip = Panel("BCupGripGlob", tech.Cell.GripperBC);
        grip.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grip, -20.0);
        Assert.Equal(268.3, r1.GripperHoldXfm.DY, 1);                       // (typed at the brake, the part as bend 2 left it)
        Assert.All(((IBSimStage)tech.Cell.Deposits[0]).Steps, s => Assert.Equal(-1915.5, s.RobotPose(1).TipPt.Y, 1));   // (R2's: -1932.1)
    }

    [Fact]
    public void DepositPanel_RegripNoneLaysThePartWithTheHoldItNowArrivesIn()
    {
        // machine 3's 600x300x3 U: bend 1's "Add regrip" at post bend (R1, the menu's call), the deposit panel's regrip
        // row "Add" (R2), Y -20 typed on R1's cup panel and -30 on R2's; then the row's "none": laid with R1's hold
        var tech = ShippedU(600, 300, 3, 100, 200);
        var r1 = tech.Cell.AddRegrip(tech.Ops[0].NextOp, BCRegrip.EFlavor.PostBend, true);
        PickDepositRegrip(tech);
        IBSimStage d = tech.Cell.Deposits[0];
        foreach (var (rg, y) in new[] { (r1, -20.0), (tech.Cell.Deposits[0].Regrip, -30.0) })
        {
            tech.Frame = new SFrame(rg);
            var grip = Panel("BCupGripGlob", tech.Cell.GripperBC);
            grip.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grip, y);
        }
        Assert.Equal(-1906.7, d[EBPhase.OnDock].RobotPose(1).TipPt.Y, 1);   // R2's hold
        PickDepositRegrip(tech, "mNone");                                    // "none"; past the refresh (WPF) its setter
        tech.Cell.Regrips.RemoveIf(a => a.PreDeposit && tech.Cell.Deposits.None(x => x.RegripId == a.UID));   // drops R2
        tech.ResetStages();
        Assert.Equal(["P", "1", "R1", "2", "D"], tech.Stages.Select(a => a.NavTag));
        Assert.Equal(-1915.3, d[EBPhase.OnDock].RobotPose(1).TipPt.Y, 1);   // R1's (was R2's, -1906.7)
    }

    [Fact]
    public void DepositPanel_EachOfTwoDepositsIsLaidWithItsOwnRegripsHold()
    {
        // machine 3's 600x300x3 U: the deposit panel's Pattern = Alternating (D1, D2), D1's regrip row "Add" (R1), D2's
        // (R2), Y -20 typed on R1's cup panel and -40 on R2's: D1 is laid with R1's hold, D2 with R2's; D1's "none": as bent
        var tech = ShippedU(600, 300, 3, 100, 200);
        SetOnDepositPanel(tech, "Pattern", EBDeposit.Alternating);
        double Tip(int n) => ((IBSimStage)tech.Cell.Deposits[n])[EBPhase.OnDock].RobotPose(1).TipPt.Y;
        double bent = Tip(0);
        PickDepositRegrip(tech, "mAdd", 0);
        PickDepositRegrip(tech, "mAdd", 1);
        Assert.Equal(["P", "1", "2", "R1", "R2", "D1", "D2"], tech.Stages.Select(a => a.NavTag));
        foreach (var (rg, y) in new[] { (tech.Cell.Regrips[0], -20.0), (tech.Cell.Regrips[1], -40.0) })
        {
            tech.Frame = new SFrame(rg);
            var grip = Panel("BCupGripGlob", tech.Cell.GripperBC);
            grip.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grip, y);
        }
        Assert.Equal(-2038.2, Tip(0), 1);                                   // R1's (was R2's, -2020.6)
        Assert.Equal(-1897.9, Tip(1), 1);                                   // R2's
        PickDepositRegrip(tech, "mNone", 0);                                // D1's "none"; past the refresh (WPF) its setter
        tech.Cell.Regrips.RemoveIf(a => a.PreDeposit && tech.Cell.Deposits.None(x => x.RegripId == a.UID));   // drops R1
        tech.ResetStages();
        Assert.Equal(["P", "1", "2", "R1", "D1", "D2"], tech.Stages.Select(a => a.NavTag));
        Assert.Equal(bent, Tip(0), 1);                                      // as bent, not by R2
        Assert.Equal(-1897.9, Tip(1), 1);
    }

    [Fact]
    public void GripperPanel_PutOnSurfaceHoldsThePlaneInItsMiddle()
    {
        var tech = ShippedU();
        var rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        E3Plane At(double y) => tech.Model.Planes.Single(a => a.TrueShape[0].QContains(new Point2(100, y)));
        foreach (var (stage, src) in new (IBSimStage, IGripSource)[] { (tech.Cell.Pickup, tech.Cell.Pickup), (rg, rg), (tech.Ops[0], tech.Cell.Pickup) })
        {
            tech.Frame = new SFrame(stage);                                 // the cup gripper's panel at the pickup, a regrip, bend 1
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            var put = panel.GetType().GetMethod("SetGripperPlane", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var (plane, y) in new[] { (At(90), 86.1), (At(50), 50) })   // "Put on surface", the third flange picked, then
            {                                                                    // the base (PickAPlane's cursor is WPF's)
                put.Invoke(panel, [src, plane]);
                var hold = src.GripperHoldXfm.ToCS().Org;
                Assert.Equal(new Point3(100, y, 2), hold, (a, b) => a.DistTo(b) < 0.01);   // in the plane's middle
                Assert.Same(plane, src.GripperPlane);
                Assert.Equal(0.0, panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel));
            }
            Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
        }
    }

    [Fact]
    public void JawGripperPanel_AHoldTypedOntoAnotherPlaneTurnsTheBendsAndRefreshes()
    {
        foreach (var (at, shift) in new[] { (0, -150.0), (1, 150.0) })     // at the pickup, at bend 1 (the part turned)
        {
            var tech = ShippedU(600, 300, 3, 150);
            tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "Jaw gripper 60");
            tech.Frame = new SFrame(at == 0 ? tech.Cell.Pickup : tech.Ops[0]);
            var panel = Panel("BJawGripGlob", tech.Cell.GripperBC);
            var y = panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
            double before = tech.Cell.Pickup.GripperHoldXfm.DY;
            var wpf = Assert.Throws<TargetInvocationException>(() => y.SetValue(panel, shift));   // Y typed from the far flange
            Assert.IsType<FileNotFoundException>(wpf.InnerException);                             // onto the near: the refresh (WPF)
            Assert.Equal(before - 150, tech.Cell.Pickup.GripperHoldXfm.DY, 6);
            Assert.Same(tech.Cell.Pickup.GripperPlane, tech.Ops[0].GripperPlane);                 // the bend holds its grip source's
            Assert.True(tech.Ops[0].IsFlipped);                                                   // the jaw's fix: turned over
            Assert.True(tech.Ops[0][EBPhase.ThickSideIn].RobotPose(1).TipCS.Org.Y < 0);          // turned round: the held flange in front
        }
    }

    // a pick on a plane, as PickAPlane hands it to the panel's callback (its test pick; the constructor reaches WPF's
    // cursors): what the callback threw
    static Exception Pick(Glob panel, E3Plane plane, Point3 at)
        => Record.Exception(() => panel.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(m => m.GetParameters().Select(a => a.ParameterType).SequenceEqual([typeof(E3Plane), typeof(EMouse), typeof(Point3)]))
            .Invoke(panel, [plane, EMouse.RightClick, at]))?.InnerException;

    [Fact]
    public void JawGripperPanel_PutOnSurfaceHoldsThePickedPlane()
    {
        var tech = ShippedU(600, 300, 3, 150);                              // held on the far flange
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "Jaw gripper 60");
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var panel = Panel("BJawGripGlob", tech.Cell.GripperBC);
        foreach (var y in new[] { 73.35, 226.65 })                          // "Put on surface", the near flange picked, then the far
        {
            var plane = tech.Model.Planes.Single(a => a.TrueShape[0].QContains(new Point2(300, y)));
            var wpf = Pick(panel, plane, Point3.Zero);
            Assert.Equal(new Point3(300, y, 3), tech.Cell.Pickup.GripperHoldXfm.ToCS().Org, (a, b) => a.DistTo(b) < 0.01);   // in its middle
            Assert.Same(plane, tech.Cell.Pickup.GripperPlane);
            Assert.IsType<FileNotFoundException>(wpf);                      // the panel's refresh (WPF)
        }
        Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
    }

    [Fact]
    public void JawPickupPanel_AlignToEdgeTurnsThePickedEdgeAlongTheDispenser()
    {
        var tech = ShippedU(600, 300, 3, 150);
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var cup = Panel("BCupGripGlob", tech.Cell.GripperBC);              // "Use jaw gripper" (its button's tip is WPF's)
        cup.GetType().GetMethod("SwitchGripper", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cup, [true]);
        var cell = tech.Cell;
        tech.Frame = new SFrame(cell.Pickup);
        var panel = Panel("BJawPickupGlob", cell.Pickup);
        var plane = tech.Model.Planes.Single(a => a.TrueShape[0].QContains(new Point2(300, 50)));
        foreach (int turns in new[] { 0, 2, 3 })                            // the blank at 0°, 90°, 180° ("Rotate part")
        {
            cell.DispenserExpert.NextHeading(cell.Pickup, turns);
            for (int i = 0; i < 2; i++)                                     // "Align to edge" (X), the flat's bottom edge picked; again
            {
                var wpf = Pick(panel, plane, (Point3)new Point2(300, 0) * plane.Xfm);
                Assert.IsType<FileNotFoundException>(wpf);                  // the panel's update (WPF)
                var x = Vector3.XAxis * cell.Pickup.PartRestXfm;                  // the blank's heading on the shelf
                Assert.Equal(-Math.PI / 2, Math.Atan2(x.Y, x.X), 6);           // the edge along Y, its outside to -X
            }
        }
        Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));   // laid on the dispenser
    }

    [Fact]
    public void GripperTool_AMultigripperMsRequestKeepsTheCupsItChose()
    {
        // machine 3's 1500x800x3 plate held by MultigripperM: the gripper tool's request (its window is WPF's) sets the
        // arms, the cups it turns on and the cup type it chose
        var tech = ShippedU(1500, 800, 3, 400);
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().OfType<BGripperM>().Single();
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var tool = Panel("BGripperToolGlob", new GripperTool.Proxy(tech.Cell.GripperBC));
        tool.GetType().GetMethod("Do", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, []);
        var gt = (GripperTool)tool.GetType().GetField("gt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);
        tool.GetType().GetMethod("SetMultiGripperM", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, [gt]);
        Assert.All(((BCupGripConfig)tech.Cell.Pickup.GripConfig).CupType, a => Assert.Equal(gt.CupName, a));   // (were the old cups)
    }

    [Fact]
    public void GripperTool_AHoldSetBackHoldsThePlaneUnderIt()
    {
        // the U with Y 75 typed (the third flange): back on the base; the 600x300 bent at 150 with Y -150 typed (the lower
        // flange): its middle on the bend, so where the default hold stands
        foreach (var (make, typed, at) in new (Func<BendTech>, double, Point3)[] { (() => ShippedU(), 25, new(100, 50, 2)), (() => ShippedU(600, 300, 3, 150), -150, new(300, 226.6, 3)) })
        {
            var tech = make();
            tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().OfType<BGripperS>().Single();
            tech.Frame = new SFrame(tech.Cell.Pickup);
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            var y = panel.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.Throws<TargetInvocationException>(() => y.SetValue(panel, typed));   // Y typed at the pickup: another plane
            var tool = Panel("BGripperToolGlob", new GripperTool.Proxy(tech.Cell.GripperBC));   // the gripper tool's request (its
            tool.GetType().GetMethod("Do", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, []);   // window is WPF's)
            var gt = tool.GetType().GetField("gt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);
            tool.GetType().GetMethod("SetMultiGripperS", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, [gt]);
            Assert.Equal(at, tech.Cell.Pickup.GripperHoldXfm.ToCS().Org, (a, b) => a.DistTo(b) < 0.1);
            Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
            var tip = ((IBSimStage)tech.Ops[^1]).Steps[^1].RobotPose(1).TipPt;   // the last bend posed on it, as the fresh part's
            Assert.True(tip.DistTo(((IBSimStage)make().Ops[^1]).Steps[^1].RobotPose(1).TipPt) < 0.1, $"{tip}");
        }
    }

    [Fact]
    public void GripperPanel_APartWhosePlanesMiddleIsOffItIsHeldOnIt()
    {
        // the 300x200 blank with a 100x120 notch from its top edge, bent at y 30: its base's box has its middle in the notch
        MCIndex.Reload();
        var blank = new Pline([new(0, 0), new(300, 0), new(300, 200), new(200, 200), new(200, 80), new(100, 80), new(100, 200), new(0, 200)]) { IsClosed = true };
        var tech = U((BendMachine)Machine.Get("3"), blank, 2, [30]);
        var pickup = tech.Cell.Pickup;
        Assert.NotNull(pickup.GripperPlane);                                // the fresh cell holds a plane
        tech.Frame = new SFrame(pickup);
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
        var put = panel.GetType().GetMethod("SetGripperPlane", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var plane in tech.Model.Planes.OrderBy(a => a.Area))      // "Put on surface", the flange, then the base picked
        {                                                                   // (PickAPlane's cursor is WPF's)
            put.Invoke(panel, [pickup, plane]);
            Assert.Same(plane, BCellUtil.PlaneUnder(tech, pickup.GripperHoldXfm));
        }
        Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "Jaw gripper 60");
        var jaw = Panel("BJawGripGlob", tech.Cell.GripperBC);
        foreach (var plane in tech.Model.Planes.OrderBy(a => a.Area))      // the jaw gripper's "Put on surface", the same picks
        {
            Assert.IsType<FileNotFoundException>(Pick(jaw, plane, Point3.Zero));   // the panel's refresh (WPF)
            Assert.Same(plane, BCellUtil.PlaneUnder(tech, pickup.GripperHoldXfm));
        }
        Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
    }

    [Fact]
    public void GripperPanel_APlaneWhoseMiddleIsInAHoleIsHeldOverItByCupsAndOnItsMaterialByJaws()
    {
        // the 300x200 blank with a 100x100 hole at x 100..200, y 66..166, bent at y 30: its base's box has its middle in the hole
        MCIndex.Reload();
        var hole = Pline.MakeRectangle(100, 66, 200, 166);
        var tech = U((BendMachine)Machine.Get("3"), Pline.MakeRectangle(0, 0, 300, 200), 2, [30], hole);
        var (pickup, bas) = (tech.Cell.Pickup, tech.Model.Planes.MaxBy(a => a.Area));
        void HeldOnTheBase(bool overHole)                                   // a cup gripper's hold may stand over the hole (its
        {                                                                   // cups are checked), a jaw gripper's stays on material
            Assert.Equal(overHole, hole.QContains((Point2)pickup.GripperHoldXfm.ToCS().Org));
            Assert.Same(bas, BCellUtil.PlaneUnder(tech, pickup.GripperHoldXfm));
            Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
        }
        HeldOnTheBase(true);                                                // the fresh cell's hold
        tech.Frame = new SFrame(pickup);
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);             // "Put on surface", the base picked (PickAPlane's cursor is WPF's)
        panel.GetType().GetMethod("SetGripperPlane", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, [pickup, bas]);
        HeldOnTheBase(true);
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "Jaw gripper 60");
        var jaw = Panel("BJawGripGlob", tech.Cell.GripperBC);
        foreach (var plane in tech.Model.Planes.OrderBy(a => a.Area))      // the jaw's "Put on surface", the flange, then the base
            Assert.IsType<FileNotFoundException>(Pick(jaw, plane, Point3.Zero));   // picked: the panel's refresh (WPF)
        Assert.Equal(new Point3(150, 183, 2), pickup.GripperHoldXfm.ToCS().Org, (a, b) => a.DistTo(b) < 0.1);
        HeldOnTheBase(false);
        var y = jaw.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic);
        y.SetValue(jaw, 116 - pickup.GripperHoldXfm.DY);                   // the jaw's Y typed into the hole: held on no plane
        Assert.All(tech.Ops.SelectMany(a => ((IBSimStage)a).Steps), s => Assert.True(s.RobotPose(1).IsIKBroken()));
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().OfType<BGripperS>().Single();
        var tool = Panel("BGripperToolGlob", new GripperTool.Proxy(tech.Cell.GripperBC));   // the gripper tool's request (its window
        tool.GetType().GetMethod("Do", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, []);   // is WPF's): the blank's
        var gt = tool.GetType().GetField("gt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);   // middle is in the hole
        tool.GetType().GetMethod("SetMultiGripperS", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tool, [gt]);
        HeldOnTheBase(true);
    }

    [Fact]
    public void CupGripperPanel_AHoldOverAHoleGripsAndBends()
    {
        // machine 3's 2x2 cup gripper on the 200x260x2 blank bent at y 50 with a 40x140 slot at x 80..120, y 90..230, and
        // on the 600x400x3 bent at y 50 with a 40x40 hole about its base's middle: the base's middle is over the hole
        MCIndex.Reload();
        foreach (var (blank, t, hole, at) in new[] { (Pline.MakeRectangle(0, 0, 200, 260), 2.0, Pline.MakeRectangle(80, 90, 120, 230), new Point3(100, 156.1, 2)),
            (Pline.MakeRectangle(0, 0, 600, 400), 3.0, Pline.MakeRectangle(280, 206.6, 320, 246.6), new Point3(300, 226.6, 3)) })
        {
            var tech = U((BendMachine)Machine.Get("3"), blank, t, [50], hole);
            tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "Cup gripper 2x2");
            var pickup = tech.Cell.Pickup;
            void HeldOverTheHole()
            {
                Assert.Equal(at, pickup.GripperHoldXfm.ToCS().Org, (a, b) => a.DistTo(b) < 0.1);
                Assert.Equal(0, ((BCupGrip)tech.Cell.Gripper).GetLeakyCups(tech.Ops[0], pickup, false, false).Count);   // all cups on the part
                Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
            }
            HeldOverTheHole();                                              // the fresh cell's hold
            tech.Frame = new SFrame(pickup);
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            var shift = Record.Exception(() => panel.GetType().GetMethod("AutoShift", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, []));
            Assert.IsType<FileNotFoundException>(shift.InnerException);    // "Auto shift" (its menu is WPF's): the panel's update (WPF)
            HeldOverTheHole();
            foreach (var plane in tech.Model.Planes.OrderBy(a => a.Area))  // "Put on surface", the flange, then the base picked
                panel.GetType().GetMethod("SetGripperPlane", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, [pickup, plane]);
            HeldOverTheHole();
        }
    }

    [Fact]
    public void CupGripperPanel_TheGripperChosenIsTheCells()
    {
        var tech = ShippedU(600, 300, 3, 150);
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
        var gripper = panel.GetType().GetProperty("Gripper", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var (name, off) in new[] { ("Cup gripper 2x2", 2), ("Cup gripper 3x4", 4) })   // the Gripper choice, then back
        {
            var g = (BCupGrip)tech.Cell.Computer.GetGrippers().Single(a => a.Name == name);
            Assert.IsType<FileNotFoundException>(Record.Exception(() => gripper.SetValue(panel, g)).InnerException);   // its refresh (WPF)
            Assert.Same(g, tech.Cell.Gripper);
            Assert.Same(g, gripper.GetValue(Panel("BCupGripGlob", tech.Cell.GripperBC)));   // a fresh panel
            Assert.Same(g, ((BCupGripConfig)tech.Cell.Pickup.GripConfig).Gripper);
            Assert.Equal(off, g.GetLeakyCups(tech.Ops[0], tech.Cell.Pickup, false, false).Count);
            Assert.All(tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps), s => Assert.False(s.RobotPose(1).IsIKBroken()));
        }
    }

    [Fact]
    public void CupGripperPanel_AFlexibleGripperChosenTakesItsOwnArmSettings()
    {
        var tech = ShippedU(1500, 800, 3, 400);
        tech.Frame = new SFrame(tech.Cell.Pickup);
        Glob Arms(string name)                                              // the cup panel's Gripper choice, then its Configure: the arms' panel
        {
            var panel = Panel("BCupGripGlob", tech.Cell.GripperBC);
            var g = tech.Cell.Computer.GetGrippers().Single(a => a.Name == name);
            Assert.IsType<FileNotFoundException>(Record.Exception(() => panel.GetType().GetProperty("Gripper", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, g)).InnerException);   // its refresh (WPF)
            return Panel(name == "MultigripperS" ? "BGripperSGlob" : "BGripperMGlob", new BFlexiGripper.Proxy(tech.Cell.GripperBC));
        }
        var s = Arms("MultigripperS");
        s.GetType().GetProperty("SValue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(s, 60.0);   // arm A turned 15
        var m = Arms("MultigripperM");
        Assert.Equal(-350.0, m.GetType().GetProperty("Slide", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m));   // arm A where M's settings put it
        Assert.IsType<FileNotFoundException>(Record.Exception(() => m.GetType().GetProperty("Symmetry", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, 2)).InnerException);   // its refresh (WPF)
    }

    [Fact]
    public void ArmsPanel_HorizontalSymmetryMirrorsTheStretchesToo()
    {
        // machine 3's 1500x800x3 plate held by MultigripperM: arm A's stretches typed 200 and 100 on the arms' panel,
        // then its Symmetry "Horizontal": arm D, A's mirror, takes A's stretches as typing them under it does
        var tech = ShippedU(1500, 800, 3, 400);
        tech.Cell.Gripper = tech.Cell.Computer.GetGrippers().OfType<BGripperM>().Single();
        tech.Frame = new SFrame(tech.Cell.Pickup);
        var m = Panel("BGripperMGlob", new BFlexiGripper.Proxy(tech.Cell.GripperBC));
        m.GetType().GetField("mSymmetry", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);   // (the panel's last choice)
        m.GetType().GetProperty("Stretch1", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, 200.0);
        m.GetType().GetProperty("Stretch2", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, 100.0);
        Assert.IsType<FileNotFoundException>(Record.Exception(() => m.GetType().GetProperty("Symmetry", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(m, 1)).InnerException);   // its refresh (WPF)
        Assert.Equal([200.0, -100.0], tech.Cell.GripperBC.Args[10..12]);   // (stayed 150, -150)
    }

    [Fact]
    public void Cell_HoldsAPlaneOfThePartThroughItsBend()
    {
        var tech = ShippedU(600, 300, 3, 150);                              // the flat's centre lies on the bend zone
        Assert.All(((IBSimStage)tech.Ops[0]).Steps, s => Assert.False(s.RobotPose(1)?.IsIKBroken() ?? true));
    }

    [Fact]
    public void PickupPanels_AFlipTurnsADownBentBlankOverAndTheCellReachesIt()
    {
        // machine 3's 200x100x2 plate bent 90 down at y 30 and 600x300x3 at y 150: held from the top, bend 1 out of reach
        foreach (var (x, y, t, at) in new[] { (200.0, 100.0, 2.0, 30.0), (600, 300, 3, 150) })
            foreach (bool jaw in new[] { false, true })
            {
                var tech = ShippedU(x, y, t, -at);
                tech.Frame = new SFrame(tech.Cell.Pickup);                  // the cup panel's "Use jaw gripper": a new cell
                if (jaw) { var cup = Panel("BCupGripGlob", tech.Cell.GripperBC); cup.GetType().GetMethod("SwitchGripper", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cup, [true]); }
                var p = tech.Cell.Pickup;
                var panel = Panel(jaw ? "BJawPickupGlob" : "BCPickupGlob", p);
                void Press(string button, int n = 1)                        // the jaw pickup panel's buttons (then its refresh, WPF)
                {
                    for (int i = 0; i < n; i++)
                        Assert.IsType<FileNotFoundException>(Record.Exception(() => panel.GetType().GetMethod(button, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, [])).InnerException);
                }
                void Flip(bool on)                                          // FlipPickup ticked or unticked; the jaw's Flip
                {
                    if (jaw) Press("FlipPart");
                    else panel.GetType().GetProperty("FlipPickup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, on);
                }
                int Broken() => tech.IStages.Cast<IBSimStage>().SelectMany(a => a.Steps).Count(s => s.RobotPose(1).IsIKBroken());
                var (hold, blank) = (p.GripperHoldXfm.ToCS().Org, Point3.Zero * p.PartXfm);
                Assert.Equal(4, Broken());                                  // bend 1 (the 600x300 stacked by its height)
                int turns = jaw && x == 600 ? 2 : 0;                        // the jaw's 600x300: Rotate part twice, its hold in front
                Flip(true);                                                 // the blank turned over, held from its other face
                Press("NextDir", turns);
                Assert.Equal(0, Broken());
                Press("NextDir", turns);
                Flip(false);                                                // unticked, a second Flip: as it was
                Assert.Equal(4, Broken());
                Assert.True(hold.DistTo(p.GripperHoldXfm.ToCS().Org) < 1e-6 && blank.DistTo(Point3.Zero * p.PartXfm) < 1e-6);
            }
    }

    [Fact]
    public void DepositPlan_NewPlanFitsThePalletsStackHeight()
    {
        foreach (var tech in new[] { ShippedU(600, 300, 3, 100, 200), ShippedU(1000, 600, 10, 100, 500) })   // 105 and 109 high
        {
            Assert.Equal(9, tech.Cell.DPlan.Qty.Z);                         // 9 layers within the Euro pallet's 1000
            Assert.Equal((EBCStatus)0, tech.Cell.Deposits[0].CState & EBCStatus.StackTooHigh);
        }
    }

    // a test that writes machine 3's saved cell layout (Machines/3/cell.txt beside the program, the floor panel's Save
    // config): the file is put back as it was after it
    static void WithMachine3Layout(Action test)
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Machines", "3", "cell.txt");
        var old = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try { test(); }
        finally { if (old != null) File.WriteAllBytes(file, old); else if (File.Exists(file)) File.Delete(file); }
    }

    // the floor panel's Advanced "Save config": the cell saves its layout (the panel's method past its check for a
    // cellconfig.curl, none for machine 3: its confirmation, MsgBox on GlobHost.It, is WPF's and fails the method)
    static void SaveConfig(BCComponent comp)
    {
        Assert.Contains(CoreJobTests.Panel(Panel("BFloorComponentGlob", comp)), a => a.Tag == EGTag.SaveConfig);
        comp.Owner.SaveConfig();
    }

    static IEnumerable<(string, Point3, int)> Floor(BCellTech cell)
        => cell.Components.Where(a => a.IsOnFloor).Select(a => (a.Item.Name, a.CS.Org, a.NHeading));

    [Fact]
    public void FloorPanel_SaveConfigBuildsTheNextCellAsSaved()
    {
        WithMachine3Layout(() =>
        {
            var tech = ShippedU(600, 300, 3, 150);
            var drop = tech.Cell.Deposits[0].Shelf;
            var panel = Panel("BFloorComponentGlob", drop);
            var angle = panel.GetType().GetProperty("Angle", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (int turn in new[] { 0, 1 })                            // the standard layout; the deposit pallet at 90°
            {
                if (turn > 0) Assert.IsType<FileNotFoundException>(Record.Exception(() => angle.SetValue(panel, turn)).InnerException);   // its refresh (WPF)
                SaveConfig(drop);
                var next = ShippedU();                                      // the machine's next cell, another part
                Assert.Equal(Floor(tech.Cell), Floor(next.Cell));           // each component at its place and heading
                Assert.Equal(["P", "1", "2", "D"], next.Stages.Select(a => a.NavTag));
            }
            Assert.Equal(90, drop.NHeading);
        });
    }

    [Fact]
    public void FloorPanel_ASavedLibraryGripperComesBackAsItself()
    {
        WithMachine3Layout(() =>
        {
            var tech = ShippedU(1500, 800, 3, 400);                     // the cup panel's Gripper MultigripperS, saved
            tech.Frame = new SFrame(tech.Cell.Pickup);
            var gripper = typeof(Part).Assembly.GetType("Flux.BCupGripGlob").GetProperty("Gripper", BindingFlags.Instance | BindingFlags.NonPublic);
            var g = tech.Cell.Computer.GetGrippers().Single(a => a.Name == "MultigripperS");
            Assert.IsType<FileNotFoundException>(Record.Exception(() => gripper.SetValue(Panel("BCupGripGlob", tech.Cell.GripperBC), g)).InnerException);   // its refresh (WPF)
            SaveConfig(tech.Cell.Deposits[0].Shelf);
            var next = ShippedU(1500, 800, 3, 400);                     // the machine's next cell: the gripper saved
            Assert.Same(g, next.Cell.Gripper);
            Assert.Same(g, gripper.GetValue(Panel("BCupGripGlob", next.Cell.GripperBC)));   // a fresh panel: Configure (its GetUI is WPF's)
            Assert.Equal((EBCStatus)0, next.Cell.Pickup.CState & EBCStatus.Payload);
        });
    }

    [Fact]
    public void FloorPanel_RemovingTheLightBoxPicturesTheBlankOnItsShelf()
    {
        // machine 3's U pictured on a light box (the camera panel's "Use light box" places one), then the light box's
        // floor panel "Remove": the blank is pictured on its shelf again, the light box gone from the cell and the pickup
        var tech = ShippedU();
        var pickup = tech.Cell.Pickup;
        pickup.UseLightTable = true;
        var box = pickup.BackLight;
        var panel = Panel("BFloorComponentGlob", box);
        panel.GetType().GetMethod("RemoveItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, []);
        Assert.DoesNotContain(box, tech.Cell.Components);
        Assert.False(pickup.UseLightTable);                                 // (stayed on, with the removed box)
    }

    [Fact]
    public void FloorPanel_AnItemTurnedOffTheQuarterTurnsIsSwappedAtItsHeading()
    {
        // machine 3's U, a safety fence placed and turned 45° on its floor panel (Angle), then its Name: the light box
        // takes its place, turned as it was
        var tech = ShippedU();
        var fence = BCComponent.AutoPlace(tech.Cell, BFurniture.All[0]);
        tech.Cell.Components.Add(fence);
        var panel = Panel("BFloorComponentGlob", fence);
        Assert.IsType<FileNotFoundException>(Record.Exception(() => panel.GetType().GetProperty("AngleD", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, 45.0)).InnerException);   // its refresh (WPF)
        Assert.Equal(45, fence.NHeading);
        panel.GetType().GetProperty("Item", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, BLightBox.All[0]);
        Assert.Equal(45, tech.Cell.Components.Single(a => a.Item is BLightBox).NHeading);   // (threw: -1, no quarter turn)
    }

    [Fact]
    public void FloorPanel_ASavedJawCellsLaterCellsPickFromAShelfTheirGripperUses()
    {
        WithMachine3Layout(() =>
        {
            static void UseJaw(BendTech tech)                               // the cup gripper panel's "Use jaw gripper"
            {
                var cup = Panel("BCupGripGlob", tech.Cell.GripperBC);
                cup.GetType().GetMethod("SwitchGripper", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cup, [true]);
            }
            var tech = ShippedU(600, 300, 3, 150);
            UseJaw(tech);
            var saved = Floor(tech.Cell).ToList();                          // the dispenser and both pallets
            SaveConfig(tech.Cell.Dispenser);
            foreach (bool jaw in new[] { false, true })                     // the next cell (a cup gripper); its part on the jaw
            {
                var next = ShippedU(600, 300, 3, 150);
                if (jaw) UseJaw(next);
                Assert.Equal(saved, Floor(next.Cell));                      // every saved component back, none added
                Assert.Equal(["P", "1", "D"], next.Stages.Select(a => a.NavTag));
                Assert.True(jaw ? next.Cell.Pickup.Shelf.Item is BDispenser : next.Cell.Pickup.Shelf.Item is BPallet { CouldPickup: true });
            }
            var spare = Panel("BFloorComponentGlob", tech.Cell.Components.Single(a => a.Item is BPallet && !a.IsInUse));
            spare.GetType().GetMethod("RemoveItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(spare, []);   // its "Remove"
            SaveConfig(tech.Cell.Dispenser);                                // saved with no pallet to pick from: the cup cell places one
            Assert.True(ShippedU(600, 300, 3, 150).Cell.Pickup.Shelf.Item is BPallet { CouldPickup: true });
        });
    }

    [Fact]
    public void BendPanel_AStationRegripOfABlankPickedFlippedHoldsItByItsLowerFaceAndReaches()
    {
        // machine 3's 200x100x2 U bent down at 25 and 75 and 600x300x3 U at 100 and 200, the pickup panel's FlipPickup
        // ticked (held by the lower face), then the bend panel's "Add regrip" at the station before bend 2
        foreach (var (x, y, t, a, b) in new[] { (200.0, 100.0, 2.0, 25.0, 75.0), (600, 300, 3, 100, 200) })
        {
            var tech = ShippedU(x, y, t, -a, -b);
            var panel = Panel("BCPickupGlob", tech.Cell.Pickup);
            panel.GetType().GetProperty("FlipPickup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, true);
            BA.Testing = true;                                              // (its pick of the regrip's kind is WPF's)
            try { Assert.True(BendOpGlob.AddRegrip(tech.Ops[1])); }
            finally { BA.Testing = false; }
            var rg = tech.Cell.Regrips.Single();
            Assert.Equal(tech.Cell.Pickup.GripperHoldXfm, rg.GripperHoldXfmBefore);   // the hold the gripper has, the lower face's
            Assert.Equal(0, tech.IStages.Cast<IBSimStage>().SelectMany(s => s.Steps).Count(s => s.RobotPose(1).IsIKBroken()));
            Assert.Equal((EBCStatus)0, rg.CState & EBCStatus.Errors);       // the regrip and bend 2 reached
            Assert.Equal(0, tech.ErrorCount);
        }
    }

    [Fact]
    public void DepositPanel_ARegripAddedAfterAStationRegripStartsFromItsHold()
    {
        // machine 3's U, a station regrip before bend 2 held 10 mm further (Y typed on the gripper panel), then the
        // deposit panel's regrip row "Add" (a regrip after bend 2): it starts from the station regrip's hold, not the pickup's
        var tech = ShippedU();
        var rg = tech.Cell.AddRegrip(tech.Ops[1], BCRegrip.EFlavor.Station, true);
        tech.Frame = new SFrame(rg);
        var grip = Panel("BCupGripGlob", tech.Cell.GripperBC);
        grip.GetType().GetProperty("YPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grip, 10.0);
        PickDepositRegrip(tech);
        Assert.Equal(["P", "1", "R1", "2", "R2", "D"], tech.Stages.Select(a => a.NavTag));
        Assert.Equal(rg.GripperHoldXfm, tech.Cell.Regrips[1].GripperHoldXfmBefore);
        Assert.Equal(rg.GripperHoldXfm, ((IBSimStage)tech.Cell.Deposits[0]).Steps[^1].RobotPose(1).Hold);   // the deposit keeps it
    }

    [Fact]
    public void BendPanel_AddAtPostBendPutsTheRegripRightAfterTheBend()
    {
        // machine 3's 300x200x2 bent up at 50, 100 and 150: bend 1's panel, "Add regrip", then "Add at post bend" (the
        // menu's pick is WPF's: the call it makes, with the next bend, as for "Add at station 2")
        var tech = ShippedU(300, 200, 2, 50, 100, 150);
        Assert.True(BendOpGlob.AddRegrip(tech.Ops[0], true));
        tech.Cell.AddRegrip(tech.Ops[0].NextOp, BCRegrip.EFlavor.PostBend, true);
        Assert.Equal(["P", "1", "R1", "2", "3", "D"], tech.Stages.Select(a => a.NavTag));   // was P, 1, 2, R1, 3, D
    }

    [Fact]
    public void RegripPanel_DeleteTakesOutARegripAddedAtPostBendOnBend1()
    {
        // machine 3's U: bend 1's "Add regrip" at post bend (the menu's call), then the regrip panel's "Delete regrip"
        var tech = ShippedU();
        var rg = tech.Cell.AddRegrip(tech.Ops[0].NextOp, BCRegrip.EFlavor.PostBend, true);
        var panel = Panel("BRegripGlob", rg);
        panel.GetType().GetMethod("RemoveRegrip", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);   // (its button is WPF's)
        Assert.Equal(["P", "1", "2", "D"], tech.Stages.Select(a => a.NavTag));   // it threw (no bend before it)
    }

    [Fact]
    public void RegripPanel_DeleteTakesOutARegripAddedDuringBend1()
    {
        // machine 3's 600x300x3 U bent up at 100 and 200: bend 1's "Add regrip", "Add during bend" (the menu's pick is
        // WPF's: the calls it makes), then the regrip panel's kinds, its tooltip (bends shown to developers) and "Delete regrip"
        var tech = ShippedU(600, 300, 3, 100, 200);
        Assert.True(BendOpGlob.AddRegrip(tech.Ops[0], true));
        var rg = tech.Cell.AddRegrip(tech.Ops[0], BCRegrip.EFlavor.Clamp, true);
        rg.Flavor = BCRegrip.EFlavor.DuringBend;
        var panel = Panel("BRegripGlob", rg);
        Assert.IsType<FileNotFoundException>(Record.Exception(() => panel.GetType().GetProperty("Methods").GetValue(panel)).InnerException);   // its items (WPF)
        BA.DeveloperMC = true;
        try { panel.GetTips(panel.TempSet = []); }                      // it threw
        finally { BA.DeveloperMC = false; }
        Assert.Equal([1, 1], panel.TempSet.OfType<GInfo>().Where(a => a.Name is "Op0" or "Op").Select(a => (int)a.Value));
        panel.GetType().GetMethod("RemoveRegrip", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);   // (its button is WPF's)
        Assert.Equal(["P", "1", "2", "D"], tech.Stages.Select(a => a.NavTag));   // R1 stayed and the pickup was turned over
        Assert.False(tech.Cell.Pickup.PartFlipped);
    }
}
