using System.IO.Compression;
using Flux.Internal;

namespace Flux.Tests;

/// <summary>
/// Each fold fact builds its part through Tray; a machine passed in has its rotor setting
/// overwritten.
/// </summary>
public class FoldTests
{
    /// <summary>
    /// T is the sheet thickness and every bend's third argument; F is the default flange length.
    /// </summary>
    const double T = 1, F = 30;

    /// <summary>A w x h tray (200 x 100 unless given): a cross-shaped flat with an f mm flange (30 unless given, 5 mm short
    /// of the corners) folded up on each side by the angle, side A (at y = 0) with a lip of that length at its edge (and a
    /// return of that length at the lip's edge).</summary>
    static FoldTech Tray(bool rotor = true, FoldMachine mc = null, double w = 200, double h = 100, double f = F, double angle = Math.PI / 2, double lip = 0, double ret = 0)
    {
        var dwg = new Drawing2();
        // Side A's strip holds the flange, lip and return, so the lip bend at y = -f and the
        // return bend at y = -f - lip lie inside it.
        double fa = f + lip + ret;
        // Each flange stops 5 mm short of the corners, so the four folds do not meet.
        dwg.Add(new Pline([new(5, 0), new(5, -fa), new(w - 5, -fa), new(w - 5, 0), new(w, 0), new(w, 5), new(w + f, 5), new(w + f, h - 5),
                           new(w, h - 5), new(w, h), new(w - 5, h), new(w - 5, h + f), new(5, h + f), new(5, h), new(0, h),
                           new(0, h - 5), new(-f, h - 5), new(-f, 5), new(0, 5), new(0, 0)]) { IsClosed = true });
        // Bends run round the base in the order A (y = 0), B (x = w), C (y = h), D (x = 0); the
        // sides take these names in this order.
        foreach (var (a, b) in new (Point2, Point2)[] { (new(0, 0), new(w, 0)), (new(w, 0), new(w, h)),
                                                         (new(w, h), new(0, h)), (new(0, h), new(0, 0)) })
            dwg.Entities.Add(new E2Bendline([a, b], angle, T, 1) { KFactor = 0.4 });
        if (lip > 0)
            dwg.Entities.Add(new E2Bendline([new(5, -f), new(w - 5, -f)], Math.PI / 2, T, 1) { KFactor = 0.4 });
        if (ret > 0)
            dwg.Entities.Add(new E2Bendline([new(5, -f - lip), new(w - 5, -f - lip)], Math.PI / 2, T, 1) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = T };
        // A fresh machine gets an empty SHDict.
        mc ??= new FoldMachine { SHDict = [] };
        // This writes into the machine's own settings, so a shared machine such as the shipped one
        // is changed too.
        mc.Settings.FoldHasRotor = rotor;
        Assert.Equal(EResult.OK, part.DoSwitchToFolding(EDoFlags.None, mc));
        return part.FoldTech;
    }

    /// <summary>The folder shipped in src/Data, as key F finds it (FoldMachine.Default)</summary>
    static FoldMachine Shipped()
    {
        // The index is reloaded and Default cleared, so Default is looked up again from the data
        // on disk.
        MCIndex.Reload();
        FoldMachine.Default = null;
        return FoldMachine.Default;
    }

    [Fact]
    public void ShippedFolder_FoldsTheTrayWithItsTools()
    {
        var mc = Shipped();
        Assert.True(mc.HasRotor);
        var tech = Tray(mc: mc, w: 300, h: 200, f: 40);
        Assert.Equal(0, tech.ErrorCount);
        Assert.Equal(1.2, tech.Ops[0].AirGap);
        Assert.Equal("ENW-Standard", tech.ENWToolName);
        Assert.All(tech.Ops, o => Assert.True(o.UsesENWTool));
        // The shipped ENW tool makes up the full 300 mm asked for.
        Assert.Equal(300, mc.GetComposableLength("ENW-Standard", "ENW", 300));
    }

    [Fact]
    public void Tray_SidesStagesAndRetool()
    {
        var tech = Tray();
        Assert.Equal(["A", "B", "C", "D"], tech.Sections.Select(a => a.Name));
        Assert.Equal([0, 1, 2, 3], tech.Sections.Select(a => a.CardinalDir));
        Assert.All(tech.Sections, s => Assert.Single(s.Ops));
        // One tag per stage: the load, fold 1, then a turn and a fold three times, then the unload
        // (three turns in all).
        Assert.Equal("L1R2R3R4U", string.Concat(tech.Stages.Select(a => a.NavTag)));
        Assert.All(tech.Ops, o => Assert.False(o.IsDownFold));
        Assert.Equal(0, tech.ErrorCount);

        // C first, turned over, then A; B and D keep their order after them
        var req = new FoldSeqRequest();
        // The side sent first and turned over is folded downwards, as the next asserts show.
        req.Sides.Add(new FoldSeqRequest.Side(tech.Sections[2]) { Flipped = true });
        req.Sides.Add(new FoldSeqRequest.Side(tech.Sections[0]));
        FTooler.Retool(tech, req);
        Assert.Equal(["C", "A", "B", "D"], tech.Sections.Select(a => a.Name));
        Assert.Equal([true, false, false, false], tech.Ops.Select(a => a.IsDownFold));
        Assert.Equal(3, tech.Rotations.Count);
        // C (y = h) to A (y = 0) is a half turn.
        Assert.Equal(Math.PI, Math.Abs(tech.Rotations[0].Angle), 6);

        // dragging in the navigator: a side's folds must stay together, loading first
        Assert.False(tech.SetSequence([.. tech.Stages.Reverse()], true));
        // Loading first, folds reversed, unloading last is accepted, and the sides come out in
        // reverse: D, B, A, C.
        Assert.True(tech.SetSequence([tech.Stages[0], .. tech.Stages.OfType<FoldOp>().Reverse(), tech.Stages[^1]], false));
        Assert.Equal(["D", "B", "A", "C"], tech.Sections.Select(a => a.Name));
    }

    [Fact]
    public void FrameOfAStageAtALie()
    {
        var tech = Tray();
        var op = tech.Ops[0];
        // The frame is the stage index, the step index within the op, and a lie of 0.5 through
        // that step.
        tech.Frame = new SFrame(Array.IndexOf(tech.Stages, op), op.Steps.IndexOf(op[EFPhase.Bending]), 0.5);
        var f = tech.SimFrame;
        Assert.Equal(EFPhase.Bending, f.Step.Phase);
        Assert.Equal(0.5, f.Step.FoldLie(f.Lie), 9);
        // A fold's Release step starts with the fold already complete.
        Assert.Equal(1, op[EFPhase.Release].FoldLie(0));

        // the flange of side A (in front of the blade, y > 0) flat at the start, at 45° half way, standing when done
        var flange = op.Flex.Windward.Single();
        double MaxZ(double lie) => flange.EnumMeshes().SelectMany(m => m.Pts).Max(p => (p * op.GetPoseSheet(lie)[flange].XfmToMC).Z);
        double MaxY(double lie) => flange.EnumMeshes().SelectMany(m => m.Pts).Max(p => (p * op.GetPoseSheet(lie)[flange].XfmToMC).Y);
        // Flat at the start: the flange's top face is at Z = T.
        Assert.Equal(T, MaxZ(0), 6);
        Assert.True(MaxY(0) > F - 1);
        // At 45° the flange rises F × sin 45° ≈ 21.2, within 18..24 for F = 30.
        Assert.InRange(MaxZ(0.5), F * 0.6, F * 0.8);
        // Standing, the flange reaches F plus up to 3 mm for the bend.
        Assert.InRange(MaxZ(1), F, F + 3);
        Assert.True(MaxY(1) < 5);
        // the base stays on the table, behind the blade line (y < 0, where the panels put the gripper and the hub)
        var bb = tech.Model.Baseplane.EnumMeshes().SelectMany(m => m.Pts).Select(p => p * op.GetPoseSheet(1)[tech.Model.Baseplane].XfmToMC).ToList();
        Assert.Equal(0, bb.Min(p => p.Z), 6);
        Assert.True(bb.Max(p => p.Y) < 3);
    }

    [Fact]
    public void CycleTimeAndOvertravel()
    {
        // load 4.5 s, four folds of 0.5 + 90° + 45° back at 90°/s + 0.5, three quarter turns of 0.5 + 3 + 0.5, unload 3 s
        Assert.Equal(4.5 + 4 * 2.5 + 3 * 4 + 3, FTimeComputer.GetTotal(Tray()), 6);
        var hand = Tray(rotor: false);
        // Without a rotor each turn takes 7 s rather than 4: 4.5 + 10 + 21 + 3 = 38.5.
        Assert.Equal(4.5 + 4 * 2.5 + 3 * 7 + 3, FTimeComputer.GetTotal(hand), 6);
        // The three turns spend 18 s in their Rotate phases, 6 s of each 7 s turn.
        Assert.Equal(3 * 3, FTimeComputer.GetSummary(hand)[EFPhase.Rotate] / 2, 6);

        // A 20 mm limit is below the 30 mm standing flange, so every fold overtravels in Z.
        hand.FMachine.Settings.FoldMaxHeight = 20;
        hand.Redraw(full: true);
        Assert.Equal(4, hand.ErrorCount);
        Assert.True(hand.Ops.All(a => a.State.HasFlag(EFStatus.OvertravelZ)));
        // Masking one fold's errors drops it from the count: 4 becomes 3.
        hand.Ops[0].MaskErrors(true);
        Assert.Equal(3, hand.ErrorCount);
    }

    [Fact]
    public void TimingTooltip_EveryStepTimed_ZBWAndKB40Too()
    {
        // the status tray's Ctrl+Shift tooltip (ToolTray) times each step by the machine's table, adding up to the cycle
        static double Tip(FoldTech t) => FTimeComputer.GetRawTiming(t).Sum(d => t.FMachine.TimingDict[d.Tag] * d.Count);
        var old = FX.DataDir;
        // DataDir is swapped to a temporary folder so that "ftool:" writes land there; the finally
        // block deletes it and restores the old folder.
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            using (var z = new ZipArchive(BA.OpenWrite("ftool:ZT.tdata"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(z.CreateEntry("data.ini").Open()))
                w.Write("[Data]\nClass=Fold-ZBW\nLengths=200\n");
            var tech = Tray();
            Assert.Equal(29.5, Tip(tech), 6);
            tech.FMachine.Settings.ZBWConfig = new FZBWConfig { ZBWInstalled = true, ZBWCarriers = 4 };
            tech.FMachine.MCConfig.FZBWBlades = ["ZT"];
            tech.Ops[0].TryUseZBWBlade(-1);
            tech.Settings.UsingKB40 = true;
            tech.UnloadInfo.DisablePushback = true;
            Assert.NotNull(tech.Ops[0][EFPhase.StartZBWEngage]);
            Assert.NotNull(tech.Unloading[EFPhase.UnloadBlank]);
            // The ZBW blade, KB40 and an unload without pushback together take 2.5 s off the
            // cycle.
            Assert.Equal(29.5 - 2.5, Tip(tech), 6);
        }
        finally
        {
            Directory.Delete(FX.DataDir, true);
            FX.DataDir = old;
        }
    }

    [Fact]
    public void KB40_StationsAndPartDataSaveLoad()
    {
        var pallet = new KB40Pallet();
        pallet.SetDefaultPallets(4);
        var frame = KB40Pallet.FrameDwg.Bound;
        Assert.Equal(4, pallet.Stations.Length);
        Assert.All(pallet.Stations, s => Assert.True(frame.Contains(s.Bound)));
        // No two stations may overlap; every pair is checked once.
        Assert.DoesNotContain(pallet.Stations.SelectMany((a, i) => pallet.Stations.Skip(i + 1), (a, b) => (a, b)), p => p.a.Bound.Intersects(p.b.Bound));

        var d = new KB40Pallet.Data { Pallet = pallet, Outer = Pline.MakeRectangle(0, 0, 300, 200), Pos = pallet.Stations[1].Position + new Vector2(150, 10),
                                      StackTheta = 0.5, StackQuantity = 12, IsFlipped = true, CenteringMode = KB40Pallet.Data.ECenterMode.Corner };
        pallet.Parts.Add(d);
        Assert.Equal(KB40Pallet.EState.Ready, d.Check());
        // the Z3 shift keeps the turned stack on its station: up to the top of its turned outline
        Assert.Equal(pallet.Stations[1].Bound.YMax - d.Pos.Y - (300 * Math.Sin(0.5) + 200 * Math.Cos(0.5)), pallet.GetZ3YShiftMaxValue(d), 6);
        d.Pos = new Point2(-500, 0);
        // A position off every station reports NoStation.
        Assert.Equal(KB40Pallet.EState.NoStation, d.Check());
        d.Pos = new Point2(110, 80);

        var file = Path.GetTempFileName();
        pallet.Save(file);
        var back = KB40Pallet.Load(file);
        File.Delete(file);
        // Stations are compared by value after the load.
        Assert.Equal(pallet.Stations, back.Stations);
        var e = Assert.Single(back.Parts);
        Assert.Equal((110.0, 80.0, 0.5, 12, true), (e.Pos.X, e.Pos.Y, e.StackTheta, e.StackQuantity, e.IsFlipped));
        Assert.Equal(KB40Pallet.Data.ECenterMode.Corner, e.CenteringMode);
    }

    [Fact]
    public void ToolInventory_QuantitiesPerLength()
    {
        var old = FX.DataDir;
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The manifest names a single fold machine, "foldtest".
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(FX.DataDir, "mc")).FullName, "manifest.txt"), "foldtest|Fold|PB 2500\n");
            using (var z = new ZipArchive(BA.OpenWrite("ftool:ENW-A.tdata"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(z.CreateEntry("data.ini").Open()))
                w.Write("[Data]\nClass=Fold-ENW\nHeight=120\nLengths=20, 50, 100, 200\n");
            MCIndex.Reload();
            var mc = (FoldMachine)Machine.Get("foldtest");
            // Every length in the tool file is listed, each with quantity 0 until an inventory is
            // set.
            Assert.Equal([20, 50, 100, 200], mc.GetToolInventory("ENW-A", "ENW").Select(a => a.Item1));
            Assert.All(mc.GetToolInventory("ENW-A", "ENW"), a => Assert.Equal(0, a.Item2));
            List<Tuple<int, int>> qty = [Tuple.Create(20, 2), Tuple.Create(50, 1), Tuple.Create(100, 1), Tuple.Create(200, 1)];
            mc.SetToolInventory("ENW-A", qty);
            mc.SaveToolInventory();
            // A separate describe-only load sees the saved quantities, so SaveToolInventory
            // reaches the disk.
            var fresh = (FoldMachine)Machine.Get("foldtest", justDescribe: true);
            Assert.Equal(qty, fresh.GetToolInventory("ENW-A", "ENW"));
            // Worked numbers: the whole stock, 2 × 20 + 50 + 100 + 200 = 390, fits within 750; for
            // 175 the best fit is 100 + 50 + 20 = 170.
            Assert.Equal(390, mc.GetComposableLength("ENW-A", "ENW", 750));
            Assert.Equal(170, mc.GetComposableLength("ENW-A", "ENW", 175));
            Assert.Equal(120, ENWTool.Get("ENW-A").Height);

            // a jaw of ENW-A made up for each side within 20 mm of each end; with only one 100, the 200 mm sides are not
            mc.MCConfig.FENWTools = ["ENW-A"];
            var tech = Tray(mc: mc);
            Assert.Equal(0, tech.ErrorCount);
            mc.SetToolInventory("ENW-A", [Tuple.Create(100, 1)]);
            // After the inventory changes, InventoryChanged must be called before the ops are
            // checked again.
            tech.InventoryChanged();
            Assert.Equal(["A", "C"], tech.Ops.Where(a => a.State.HasFlag(EFStatus.NoTool)).Select(a => a.Section.Name));

            // a blade pressing harder than the ENW tool is rated for (ENW-A: no rating), on the sides that have the tool
            using (var z = new ZipArchive(BA.OpenWrite("ftool:BLF.tdata"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(z.CreateEntry("data.ini").Open()))
                w.Write("[Data]\nClass=Fold-Blade\nTonnage=400000\n");
            mc.MCConfig.FUpperBlade = mc.MCConfig.FLowerBlade = "BLF";
            tech.Redraw(full: true);
            Assert.Equal(["B", "D"], tech.Ops.Where(a => a.State.HasFlag(EFStatus.Force)).Select(a => a.Section.Name));
        }
        finally
        {
            Directory.Delete(FX.DataDir, true);
            FX.DataDir = old;
            MCIndex.Reload();
        }
    }
    [Fact]
    public void Unloading_TurnAndFinalPosition()
    {
        var tech = Tray();
        var u = tech.UnloadInfo;
        // Without a turn, unloading has three steps.
        Assert.Equal([EFPhase.UnloadA, EFPhase.UnloadHorizontal, EFPhase.UnloadComplete], tech.Unloading.Steps.Select(a => a.Phase));
        u.RotAngle = Math.PI / 2;
        // A turn angle puts an UnloadRotate step in place of UnloadHorizontal.
        Assert.Equal(EFPhase.UnloadRotate, tech.Unloading.Steps[1].Phase);
        Assert.False(u.Plan.Double);
        // a half turn about a moved centre is made in two
        u.FinalCenterShift = new Vector2(50, 0);
        u.RotAngle = Math.PI;
        Assert.Equal(2, ((FSRotateEx) tech.Unloading[EFPhase.UnloadRotate]).RotateLies.Count());
        // automatic: 5 mm short of the least Y; manual: the user's Y kept within reach
        Assert.Equal(u.HubYMin + 5, u.HubThree.Org.Y, 6);
        u.ManualMode = true;
        // A manual target below the least Y is clamped to HubYMin + 5.
        u.HubYTarget = u.HubYMin - 100;
        Assert.Equal(u.HubYMin + 5, u.HubThree.Org.Y, 6);
        u.HubYTarget = u.HubTwo.Org.Y - 10;
        Assert.Equal(u.HubTwo.Org.Y - 10, u.HubThree.Org.Y, 6);
    }

    [Fact]
    public void SetupFile_RestoresOrderHandlingAndTurns()
    {
        var tech = Tray();
        var c = tech.Sections[2];
        // A Handling grip comes back as HoldWithRotor after the setup file's round trip.
        c.GripType = FZCode.EGrip.Handling;
        c.CenterShift = new Vector2(20, -10);
        FTooler.Retool(tech, new FoldSeqRequest { Sides = { new(c) { Flipped = true } } });
        var file = Path.GetTempFileName();
        FoldSetupData.Save(file, tech.Ops[0]);
        var other = Tray();
        FoldSetupData.Load(file, other.Ops[0]);
        File.Delete(file);
        Assert.Equal(["C", "A", "B", "D"], other.Sections.Select(a => a.Name));
        var s = other.Sections[0];
        Assert.True(s.Flipped && s.HoldWithRotor);
        Assert.Equal((20.0, -10.0), (s.CenterShift.X, s.CenterShift.Y));
        // C to A is a half turn and A's centre differs from C's: two turns; A to B a quarter turn: one
        Assert.True(other.Sections[1].NeedsTwoRotations);
        Assert.True(other.Rotations[0].Plan.Double);
        Assert.False(other.Rotations[1].Plan.Double);
    }

    [Fact]
    public void JawComposition_AdjustmentsAndCentring()
    {
        // 5 mm steps, longest pieces first, halves either side of the split, horns at the ends asked
        var comp = JawMinder.Compose(1003, true, false);
        Assert.Equal([-199, -200, -200, 200, 200], comp);
        JawMinder.GetJawLandRSizes(comp, out int l, out int r);
        Assert.Equal((599, 400), (l, r));

        var tech = Tray();
        var op = tech.Ops[0];
        // This sets 100 mm on the left (-50, -50) and 75 on the right (50, 25).
        tech.JawComposition = [-50, -50, 50, 25];
        List<int> la = null, ra = null;
        int li = 0, ri = 0;
        JawMinder.GetAdjustments(op, ref la, ref ra, ref li, ref ri);
        // li = 3 points at the 0 entry, which stands for the current left pack unchanged.
        Assert.Equal([-150, -100, -50, 0, 200, 300], la[..6]);
        Assert.Equal((3, ra.IndexOf(0)), (li, ri));

        // one left piece taken off, 200 added on the right: found again as the fold's adjustments
        op.JawComposition = JawMinder.Adjust(op.CoreComposition, la, 2, ra, ra.IndexOf(200));
        Assert.Equal([-50, 50, 25, 200], op.JawComposition);
        JawMinder.GetAdjustments(op, ref la, ref ra, ref li, ref ri);
        Assert.Equal((2, 200), (li, ra[ri]));
        Assert.True(op.IsJawCompDifferent(tech.Ops[1]));

        // the side is centred on its jaw: the packs meet at x = 0
        op.Section.TryAdjustCenterX(false);
        // Worked numbers: right 50 + 25 + 200 = 275, left 50, so the centre is 225 / 2 = 112.5.
        Assert.Equal((275 - 50) / 2.0, op.Section.CenterX);
    }

    [Fact]
    public void AirGapFromBlade_AndZBWBladesOnCarriers()
    {
        var old = FX.DataDir;
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(FX.DataDir, "mc")).FullName, "manifest.txt"), "zbw|Fold|PB\n");
            foreach (var (name, data) in new[] { ("BL", "Blade\nAirGap=1.5"), ("Z1", "ZBW\nLengths=50,100,200"), ("Z2", "ZBW\nLengths=50") })
                using (var z = new ZipArchive(BA.OpenWrite($"ftool:{name}.tdata"), ZipArchiveMode.Create))
                using (var w = new StreamWriter(z.CreateEntry("data.ini").Open()))
                    w.Write("[Data]\nClass=Fold-" + data + "\n");
            MCIndex.Reload();
            var mc = (FoldMachine)Machine.Get("zbw");
            mc.Settings.ZBWConfig = new FZBWConfig { ZBWInstalled = true, ZBWCarriers = 4 };
            var op = Tray(mc: mc).Ops[0];
            Assert.Equal(T, op.AirGap); // no blade file: the sheet's
            mc.MCConfig.FUpperBlade = mc.MCConfig.FLowerBlade = "BL";
            // AirGap is read from the blade each time, so changing the configured blade changes it
            // at once.
            Assert.Equal(1.5, op.AirGap);

            // one carrier: what the inventory makes up of the 200 mm bend; both split it in the middle, sharing the pieces
            mc.MCConfig.FZBWBlades = ["Z1"];
            // One carrier holds what this stock makes up of the 200 mm bend: 100 + 50 = 150.
            mc.SetToolInventory("Z1", [Tuple.Create(100, 1), Tuple.Create(50, 1)]);
            op.TryUseZBWBlade(-1);
            Assert.Equal(EZBWCode.Left, op.ZBWCode);
            Assert.Equal(150, op.ZBWMounts.Single().Length);
            // Side 2 splits the bend at its span's middle: one mount of 100 and one of 50.
            op.ZBWBladeSide = 2;
            Assert.Equal((float)op.XSpans[0].Mid, op.ZBWRight);
            Assert.Equal([100.0, 50.0], op.ZBWMounts.Select(a => a.Length));
            // the first mount's length typed on the blade's panel, the part in inches: 2" is 50.8 mm
            op.Tech.Owner.Info.Unit = EUnit.Inch;
            op.Tech.SimFrame = new FSimFrame(op[EFPhase.Closed]);
            PanelFor("FoldBladeGlob", new FoldBladeSelectProxy(op.Tech)).Single(a => a.Tag == EGTag.ZBWLength1).Value = "2";
            Assert.Equal(50.8, op.ZBWMounts[0].Length, 6);

            // 50 mm a carrier: too short for side C
            mc.MCConfig.FZBWBlades = ["Z2"];
            var op2 = op.Tech.Ops[2];
            op2.TryUseZBWBlade(-1);
            // Too long for the 50 mm carriers: the ZBW tool is not used.
            Assert.True(op2.TooLongForZBW && !op2.UsesZBWTool);
            // the second blade asked for by its number: long enough for side C
            mc.MCConfig.FZBWBlades = ["Z2", "Z1"];
            // The argument is an index into FZBWBlades: 1 picks Z1.
            op2.TryUseZBWBlade(1);
            Assert.Equal("Z1", op2.ZBWBlade?.Name);
        }
        finally
        {
            Directory.Delete(FX.DataDir, true);
            FX.DataDir = old;
            MCIndex.Reload();
        }
    }

    [Fact]
    public void PreBend_TwoFoldsShareTheBend()
    {
        var tech = Tray();
        var op = tech.Ops[0];
        var post = tech.AddPreBend(op);
        // π − 5π/6 = π/6 = 30°, a third of the 90° fold.
        op.PrebendAngle = Math.PI * 5 / 6; // a third of the 90°
        // A pre-bent fold loses its own Bending step; the added post-bend does the rest.
        Assert.True(post.IsPostBend && !post.IsSkipped && op.IsPreBend && op[EFPhase.Bending] == null);
        // The pre-fold stops at 1/3 of the bend, where the post-fold starts, and the post-fold
        // ends at 1.
        Assert.Equal(1 / 3.0, op[EFPhase.Release].FoldLie(0), 9);
        Assert.Equal(1 / 3.0, post[EFPhase.Closed].FoldLie(0), 9);
        Assert.Equal(1, post[EFPhase.Release].FoldLie(0), 9);
        // RemovePreBend returns the fold that was pre-bent and drops the post-bend.
        Assert.Same(op, tech.RemovePreBend(post));
        Assert.DoesNotContain(post, tech.Ops);
    }

    static List<GElement> Panel(string glob, params object[] args) => CoreJobTests.Panel((Glob)CoreJobTests.New(glob, args));

    [Fact]
    public void FoldPanel_PreBendAngleShowsThePreFold_StrokeChoiceOver90()
    {
        var tech = Tray(w: 300, h: 200, f: 40);
        var op = tech.Ops[0];
        tech.AddPreBend(op);
        // The panel takes degrees; the op stores radians.
        Panel("FoldOpGlob", op).Single(a => a.Tag == EGTag.PrebendAngle).Value = 150.0;
        Assert.Equal(150.0.D2R(), op.PrebendAngle, 9);
        // Setting the angle moves the view to the end (lie 1) of the PreBend step.
        Assert.Same(op[EFPhase.PreBend], tech.SimFrame.Step);
        Assert.Equal(1, tech.SimFrame.Lie);

        // the two-stroke strategy is offered over 90° only (the setting in degrees, the angle in radians)
        Assert.DoesNotContain(Panel("FoldOpGlob", tech.Ops[1]), a => a.Tag == EGTag.FoldStrokeStrategy);
        var steep = Tray(w: 400, h: 150, f: 40, angle: Math.PI * 2 / 3);
        Assert.Contains(Panel("FoldOpGlob", steep.Ops[0]), a => a.Tag == EGTag.FoldStrokeStrategy);
    }

    [Fact]
    public void JawSplitPanel_ShowsTheJawAssembled_StageChangeIsTold()
    {
        var tech = Tray(w: 300, h: 200, f: 40, lip: 15);
        var op = tech.Ops[1];
        tech.SimFrame = new FSimFrame(op);
        var set = Panel("FoldJawSplitGlob", new FoldJawSplitProxy(op, null));
        Assert.Contains(set, a => a.Tag == EGTag.LeftJawGap);
        // Opening the jaw split panel moves the view to the fold's Assemble step.
        Assert.Equal(EFPhase.Assemble, tech.SimFrame.Step.Phase);
        Assert.Same(op, tech.SimStage);

        var heard = new List<EProp>();
        tech.PWatch((_, p) => heard.Add(p));
        tech.SimFrame = new FSimFrame(tech.Ops[2]);
        // A stage change must be reported as EProp.SimStage to watchers.
        Assert.Contains(EProp.SimStage, heard);
    }

    [Fact]
    public void ManualStepsPanel_OpensOnTheFoldsOwnSteps()
    {
        var tech = Tray(w: 300, h: 200, f: 40);
        var post = tech.AddPreBend(tech.Ops[0]);
        Assert.Contains(Panel("FoldOpGlob", post), a => a.Tag == EGTag.ManualSteps);   // its button opens the panel
        var set = Panel("ManualStepsGlob", post, tech);
        Assert.Contains(set, a => a.Tag == EGTag.MachineAxis);
        // A post-bend has a single generic step until manual steps are set.
        Assert.IsType<FSGeneric>(Assert.Single(post.Steps));
        // the gripper's axis: its stroke (behind the blade line) takes the step's own shift
        post.ManualSteps[0].Axis = FZCode.EAxis.Y31;
        var shift = (GTextBox)Panel("ManualStepsGlob", post, tech).Single(a => a.Tag == EGTag.DeltaShift);
        // Zero shift must lie within the range the panel allows.
        Assert.InRange(0.0, shift.Min, shift.Max);
    }

    [Fact]
    public void FlatBlank_IsRefused()
    {
        var part = new Part { Dwg = new Drawing2(), Thickness = T };
        part.Dwg.Add(Pline.MakeRectangle(0, 0, 300, 200));
        // A blank without bend lines is refused, and no fold tech is left behind.
        Assert.Equal(EResult.Failed, part.DoSwitchToFolding(EDoFlags.None, new FoldMachine { SHDict = [] }));
        Assert.Null(part.FoldTech);
    }

    [Fact]
    public void AutoJaw_FollowsTheCoreJaw()
    {
        var tech = Tray(w: 300, h: 200, f: 40);
        var op = tech.Ops[1];
        op.JawComposition = tech.JawComposition;            // what the upper jaw panel sets for Auto
        tech.JawComposition = JawMinder.Compose(250, false, false);
        // A fold sharing the tech's composition follows later changes to it.
        Assert.Equal(tech.JawComposition, op.JawComposition);
    }

    [Fact]
    public void Checks_BladeCrashAndGripperOutOfReach()
    {
        // side A's flange runs round the corners: folded first, its ends stand in front of B's and C's bend lines
        var dwg = new Drawing2();
        // A's flange spans -F .. 200 + F, so its ends reach past both corners.
        dwg.Add(new Pline([new(-F, -F), new(200 + F, -F), new(200 + F, 0), new(200, 0), new(200, 5), new(200 + F, 5), new(200 + F, 95),
                           new(200, 95), new(200, 100), new(0, 100), new(0, 95), new(-F, 95), new(-F, 5), new(0, 5), new(0, 0), new(-F, 0)]) { IsClosed = true });
        dwg.Entities.Add(new E2Bendline([new(0, 0), new(200, 0)], Math.PI / 2, T, 1) { KFactor = 0.4 });
        dwg.Entities.Add(new E2Bendline([new(200, 5), new(200, 95)], Math.PI / 2, T, 1) { KFactor = 0.4 });
        dwg.Entities.Add(new E2Bendline([new(0, 95), new(0, 5)], Math.PI / 2, T, 1) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = T };
        Assert.Equal(EResult.OK, part.DoSwitchToFolding(EDoFlags.None, new FoldMachine { SHDict = [] }));
        var tech = part.FoldTech;
        Assert.Equal(["A", "B", "C"], tech.Sections.Select(a => a.Name));
        // With A first, its raised ends crash the blade at B's and C's bends.
        Assert.Equal([false, true, true], tech.Ops.Select(a => a.ErrBladeCrash));
        // Folding B and C first, before A, clears both crashes.
        FTooler.Retool(tech, new FoldSeqRequest { Sides = { new(tech.Sections[1]), new(tech.Sections[2]) } });
        Assert.Equal(0, tech.ErrorCount);

        // the lip and 120° trays fold clear; a grip past the table's end is out of reach
        Assert.Equal(0, Tray(w: 300, h: 200, f: 40, lip: 15).ErrorCount);
        var steep = Tray(w: 400, h: 150, f: 40, angle: Math.PI * 2 / 3);
        Assert.Equal(0, steep.ErrorCount);
        // x = -1200 puts the grip past the table's end.
        steep.Sections[0].ResetGripPosition(new Point3(-1200, 0, 0), true);
        steep.Redraw(rev: true);
        Assert.True(steep.Sections[0].Ops[0].State.HasFlag(EFStatus.GripperOvertravel));
    }

    /// <summary>What a click at the world point selects in the fold view framed as FoldAgent frames it (the point on
    /// the screen; GLMouse: the picked VModel's object)</summary>
    static object Click(FoldTech tech, Point3 at)
    {
        Lux.SetViewport(800, 600);
        // The old scene is dropped before the new one is built.
        Lux.UIScene = null;
        var scene = new Scene(new FoldTechVM(tech), tech.Bound) { Viewpoint = Viewpoint.Top };
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        var px = Lux.WorldToPixel(at);
        // Off the screen the pick would be meaningless, so the point must land inside the 800 ×
        // 600 viewport.
        Assert.True(px.X is > 0 and < 800 && px.Y is > 0 and < 600, $"{at} off the screen at {px}");
        return Lux.Pick(px)?.VModel.Obj;
    }

    /// <summary>The panel the selection gets (Glob.GetFor: the panel's Make for the proxy)</summary>
    static List<GElement> PanelFor(string glob, object proxy)
        => CoreJobTests.Panel((Glob)typeof(Part).Assembly.GetType("Flux." + glob).GetMethod("Make", [proxy.GetType()]).Invoke(null, [proxy]));

    [Fact]
    public void FoldView_ToolsPickedOpenTheirPanels()
    {
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40);
        var op = tech.Ops[0];
        tech.SimFrame = new FSimFrame(op[EFPhase.Closed]);
        var hub = op[EFPhase.Closed].Rotor(0);
        var grip = op[EFPhase.Closed].GripperPosEx(0);

        var jaw = Assert.IsType<UpperJawSelectProxy>(Click(tech, new Point3(140, -30, T + 120)));
        // the setter writes the model, then refreshes the panel's screen (WPF, absent here)
        var wpf = Assert.Throws<System.Reflection.TargetInvocationException>(() => PanelFor("UpperJawGlob", jaw).Single(a => a.Tag == EGTag.ENWOffset).Value = 40.0);
        Assert.IsType<FileNotFoundException>(wpf.InnerException);
        // The setter wrote the model before the refresh failed.
        Assert.Equal(40, tech.ENWOffset);

        tech.SimFrame = new FSimFrame(op[EFPhase.Closed]);
        var blade = Assert.IsType<FoldBladeSelectProxy>(Click(tech, new Point3(150, 20, -1)));
        PanelFor("FoldBladeGlob", blade).Single(a => a.Tag == EGTag.AirGap).Value = 0.8;
        Assert.Equal(0.8, op.AirGap, 9);

        tech.SimFrame = new FSimFrame(op[EFPhase.Closed]);
        var gripper = Assert.IsType<FoldGripperSelectProxy>(Click(tech, new Point3(grip.X + 200, grip.Y - 40, T + 60)));
        var y = (GTextBox)PanelFor("FoldGripperGlob", gripper).Single(a => a.Tag == EGTag.PositionYZ);
        Assert.InRange((double)y.Value, y.Min, y.Max);      // the gripper behind the blade line (y < 0) as the panel shows it
        y.Value = 300.0;
        // The panel's 300 is a distance behind the blade line, stored as y = -300.
        Assert.Equal(-300, op.Section.GripPos.Y, 6);

        tech.SimFrame = new FSimFrame(tech.Rotations[0][EFPhase.Rotate]);
        var rotStep = tech.Rotations[0][EFPhase.Rotate];
        var rotor = Assert.IsType<FoldRotorSelectProxy>(Click(tech, rotStep.Rotor(0) + new Vector3(0, 0, T + 150)));
        PanelFor("FRotateGlob", rotor).Single(a => a.Tag == EGTag.SpeedPercent).Value = 50.0;
        // At 50% speed the 3 s rotation takes 6 s: 0.5 + 6 + 0.5 = 7.
        Assert.Equal(7, tech.Rotations[0].Duration, 6);                      // 4 s at full speed

        tech.SimFrame = new FSimFrame(tech.Loading);
        Point3 bg = tech.Loading.BackGauge.Left;
        var gauges = Assert.IsType<FoldBGSelectProxy>(Click(tech, bg + new Vector3(0, -10, 40)));
        var load = typeof(Part).Assembly.GetType("Flux.FLoadingGlob");
        Assert.IsType(load, load.GetMethod("Make", [gauges.GetType()]).Invoke(null, [gauges]));   // its page builds WPF controls
    }

    [Fact]
    public void UpperJawPanel_WiderSplitKeptWhenTheJawIsLengthened()
    {
        var old = FX.DataDir;
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            using (var z = new ZipArchive(BA.OpenWrite("ftool:BHX.tdata"), ZipArchiveMode.Create))
            using (var w = new StreamWriter(z.CreateEntry("data.ini").Open()))
                w.Write("[Data]\nClass=Fold-BH\nExtraBHGap=1\n");
            var mc = new FoldMachine { SHDict = [] };
            mc.MCConfig.FUpperJaw = "BHX";                                  // a blade holder whose split opens 160 mm wider
            var tech = Tray(mc: mc, w: 300, h: 200, f: 40);
            tech.SimFrame = new FSimFrame(tech.Ops[0]);
            var jaw = new UpperJawSelectProxy(tech);
            // each setter writes the model, then refreshes the panel's screen (WPF, absent here)
            Assert.Throws<System.Reflection.TargetInvocationException>(() => PanelFor("UpperJawGlob", jaw).Single(a => a.Tag == EGTag.JawGap).Value = 300.0);
            // The split asked for is kept even though it is wider than the jaw's default.
            Assert.Equal(300, tech.UpperJawSplit);
            Assert.Throws<System.Reflection.TargetInvocationException>(() => PanelFor("UpperJawGlob", jaw).Single(a => a.Tag == EGTag.Length).Value = 1000.0);
            Assert.Equal(300, tech.UpperJawSplit);
        }
        finally
        {
            Directory.Delete(FX.DataDir, true);
            FX.DataDir = old;
        }
    }

    [Fact]
    public void FoldView_AfterF6RoundThroughTheModel_PosesTheModelShown()
    {
        var tech = Tray();
        var part = tech.Owner;
        var bound = tech.Bound;
        var editor = new PartEditor(part);                                  // not the current editor: FoldAgent.Activate reaches the navigator (WPF)
        editor.ShowFolding();                                               // F, F6 to the model (folded from the flat again), F6 to the drawing
        editor.NextSkin(); editor.NextSkin();
        Assert.Equal(EPartView.Drawing, editor.Skin);
        part.DoSwitchToFolding(fm: tech.FMachine);                          // F: ShowFolding's UI.PickMC picks from a list (WPF)
        editor.ShowFolding();
        Assert.Equal(EPartView.FoldIt, editor.Skin);
        // After the round, the part is posed on the machine as it was before.
        Assert.Equal(bound, part.FoldTech.Bound);                           // the part posed on the machine, as FoldAgent.Refresh frames it
    }

    /// <summary>The tray on a folder picked at F, Use as base plane on its last plane, fold 3 skipped on its panel</summary>
    static (Part part, Model3 model, PartEditor editor, FoldTech tech) TrayOnItsLastPlaneFold3Skipped()
    {
        var part = Tray().Owner;
        var model = part.Model;
        var editor = new PartEditor(part);                                  // not the current editor: its views make no agent (they reach WPF)
        editor.ShowFolding();
        Model3Tests.UseAsBasePlane(editor, model.Planes.Last());
        var tech = part.FoldTech;
        Panel("FoldOpGlob", tech.Ops[2]).OfType<GButton>().Single(e => e.Tag == EGTag.SkipForBending).Action();
        return (part, model, editor, tech);
    }

    /// <summary>PreBent ticked on a bend's panel (the panel reads the current editor)</summary>
    static void TickPreBent(PartEditor editor, E3Flex flex)
    {
        // Current is static; the finally block clears it so no other fact sees this editor.
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        try { Panel("E3FlexGlob", flex).Single(a => a.Tag == EGTag.PreBent).Value = true; }
        finally { typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null); }
    }

    [Fact]
    public void FoldView_F6Key3BAndTheChooser_KeepTheModelAndItsFolding_TillTheFlatIsEdited()
    {
        var (part, model, editor, tech) = TrayOnItsLastPlaneFold3Skipped();
        editor.NextSkin(); editor.NextSkin(); editor.NextSkin();            // F6 round: model, drawing, folding
        Assert.Equal((EPartView.FoldIt, tech, model), (editor.Skin, part.FoldTech, part.Model));
        editor.ShowModel(); editor.ShowFolding();                           // key 3, F; the chooser; B
        editor.DocSkin = EPartView.Model.XL(); editor.DocSkin = EPartView.FoldIt.XL();
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // ShowBending's Hourglass is WPF
        // Bending must leave the folding, the model and its chosen base plane untouched.
        Assert.Equal((EPartView.FoldIt, tech, model, model.Planes.Last()), (editor.Skin, part.FoldTech, part.Model, model.Baseplane));
        editor.ShowModel();                                                 // key 3, PreBent ticked on a bend's panel, 2, 3, F
        TickPreBent(editor, model.Flexes.First());
        editor.ShowDrawing();
        editor.ShowModel();
        part.DoSwitchToFolding(fm: tech.FMachine);                          // ShowFolding's UI.PickMC picks from a list (WPF)
        editor.ShowFolding();
        // One pre-bent bend line gives one pre-bend fold.
        Assert.Equal((1, 1), (part.Dwg.Bendlines.Count(a => a.IsPreBent), part.FoldTech.Ops.Count(a => a.IsPreBend)));
        editor.ShowDrawing();                                               // 2, a hole drawn (circle r10 at the middle), F6 round to the folding: the new model's
        var circle = CoreJobTests.Tool("CircleMaker", part.Dwg, 2, 4);
        CoreJobTests.Type(circle, 100, 50);
        CoreJobTests.SetField(circle, "mR", 10.0);
        CoreJobTests.Call(circle, "RunCompleted");
        editor.NextSkin();
        // Editing the flat rebuilds the model: its unfold now has two outlines (the blank and the
        // hole); the machine is kept.
        Assert.Equal((EPartView.FoldIt, tech.FMachine, 2), (editor.Skin, part.FoldTech.FMachine, SheetUnfolder.Unfold(part.FoldTech.Model).E2Plines.Count()));
    }

    [Fact]
    public void FoldView_ASaveInTheModelViewAfterATick_KeepsTheModelItsBasePlaneAndItsFolding()
    {
        var (part, model, editor, tech) = TrayOnItsLastPlaneFold3Skipped();
        editor.ShowModel();                                                 // key 3, PreBent ticked on a bend's panel, Ctrl+S
        TickPreBent(editor, model.Flexes.First());
        part.Info.FileName = Path.Combine(Path.GetTempPath(), "flux-tray-saved.fx");
        try
        {   Assert.True(editor.Save());                                     // DocCmds.Save's call (its tab update is WPF)
            Assert.Single(Part.LoadFX(part.Info.FileName, Part.EFXLoadFlags.All).Dwg.Bendlines, a => a.IsPreBent);
        }
        finally { File.Delete(part.Info.FileName); }
        editor.NextSkin(); editor.NextSkin();                               // F6 twice: the drawing, the folding
        editor.ShowModel(); editor.ShowFolding();                           // key 3, F; the chooser
        editor.DocSkin = EPartView.Model.XL(); editor.DocSkin = EPartView.FoldIt.XL();
        // Fold 3 stays skipped and the pre-bend stays after the save and the view changes.
        Assert.Equal((EPartView.FoldIt, tech, model, model.Planes.Last(), true, 1), (editor.Skin, part.FoldTech, part.Model, model.Baseplane, tech.Ops[2].IsSkipped, tech.Ops.Count(a => a.IsPreBend)));
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // B (ShowBending's Hourglass is WPF): a bend of each line
        // Every bend op has one flex for each of its lines.
        Assert.All(part.BendTech.Ops, a => Assert.Equal(a.Lines.Count, a.Flexes.Length));
    }

    [Fact]
    public void KB40_StationsAndStacksPicked_StacksWrittenToTheProgram()
    {
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40);
        tech.Settings.UsingKB40 = true;
        var pallet = tech.QPallet;
        Lux.SetViewport(800, 600);
        Lux.UIScene = null;
        // The pallet frame inflated by 1.1 keeps the stations inside the view.
        var scene = new Scene(new KB40PalletVM(pallet), KB40Pallet.FrameDwg.Bound.InflatedF(1.1));     // as KB40Agent shows it
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        object Click(double x, double y) => Lux.Pick(Lux.WorldToPixel(new Point2(x, y)))?.VModel.Obj;

        var station = Click(pallet.Stations[0].Bound.XMax, 800);
        Panel("KB40StationGlob", station).Single(a => a.Tag == EGTag.Width).Value = 1000.0;
        Assert.Equal(1000, pallet.Stations[0].Size.Y);

        var stack = pallet.Parts.Single();
        stack.StackQuantity = 12;
        // A click on the stack's right edge picks the stack rather than its station.
        Assert.Same(stack, Click(new Bound2(stack.Footprint()).XMax, 300));
        var output = Panel("KB40PartGlob", stack).Single(a => a.Tag == EGTag.OutputToXML);
        Assert.Equal(true, output.Value);                                   // a ready stack is output unless told not to

        var dir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            tech.Settings.Outputs.FoldCodeDestination = dir;
            tech.GenAllOutputs();
            var kb = System.Xml.Linq.XDocument.Load(tech.ProgramFile).Root.Element("KB40");
            Assert.Equal("12", kb.Element("Stack").Attribute("StackQuantity").Value);
            output.Value = false;
            tech.GenAllOutputs();
            // An unticked stack is left out: the KB40 element is written empty.
            Assert.Empty(System.Xml.Linq.XDocument.Load(tech.ProgramFile).Root.Element("KB40").Elements());
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void KB40Editor_StackPanelWithoutAPart_ShowsEachPageAndTakesTheHead()
    {
        // the pallet opened on its own (KB40Editor): no part editor, so the stack's panel has no fold tech
        var pallet = new KB40Pallet();
        pallet.SetDefaultPallets(1);
        var d = new KB40Pallet.Data { Pallet = pallet, Outer = Pline.MakeRectangle(0, 0, 300, 200), Pos = pallet.Stations[0].Position + new Vector2(10, 10) };
        pallet.Parts.Add(d);
        d.State = d.Check();
        void Page(KB40Pallet.Data.EPage p)          // a tab clicked: the page is set, then the panel rebuilt (WPF)
        {   try { Panel("KB40PartGlob", d).Single(e => e.Tag == EGTag.Pages).Value = p; } catch (System.Reflection.TargetInvocationException) { }
            Assert.Equal(p, d.Page);
        }
        try
        {
            // Without a fold tech, every value the page shows must still read without error.
            Assert.All(Panel("KB40PartGlob", d).Where(e => e.Path != null), e => _ = e.Value);      // every value the page shows
            Page(KB40Pallet.Data.EPage.Head);
            Panel("KB40PartGlob", d).Single(e => e.Tag == EGTag.HeadXY).Value = 500.0;
            Assert.Equal(500, d.HeadPos.X);
            Page(KB40Pallet.Data.EPage.Center);
            Assert.All(Panel("KB40PartGlob", d).Where(e => e.Path != null), e => _ = e.Value);
        }
        finally { Page(KB40Pallet.Data.EPage.Part); }
    }

    [Fact]
    public void GripperPanel_TakesAPositionOnASideOfTwoFolds()
    {
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40, lip: 15);
        var a = tech.Sections[0];
        tech.SimFrame = new FSimFrame(a.Ops[0][EFPhase.Closed]);
        PanelFor("FoldGripperGlob", new FoldGripperSelectProxy(tech)).Single(e => e.Tag == EGTag.PositionYZ).Value = 300.0;
        Assert.Equal(-300, a.GripPos.Y, 6);
        Assert.Same(a.Ops[^1][EFPhase.GripperDescend], tech.SimFrame.Step);     // the view on the gripper coming down for the side's last fold
    }

    [Fact]
    public void GripperPanel_SideWhoseLastFoldIsSkipped_ViewStaysOnTheSide()
    {
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40, lip: 15);
        var a = tech.Sections[0];
        Panel("FoldOpGlob", a.Ops[1]).OfType<GButton>().Single(e => e.Tag == EGTag.SkipForBending).Action();
        tech.SimFrame = new FSimFrame(a.Ops[0][EFPhase.Closed]);
        PanelFor("FoldGripperGlob", new FoldGripperSelectProxy(tech)).Single(e => e.Tag == EGTag.PositionYZ).Value = 300.0;
        Assert.Equal(-300, a.GripPos.Y, 6);
        Assert.Same(a.Ops[0], tech.IStages[tech.Frame.Stage]);      // the navigator's stage: the side's fold made
    }

    [Fact]
    public void LoadingPanel_NextPrevGoToEachSidesFirstFoldMade()
    {
        // the three-fold part (the lip tray with a 10 mm return), fold 1 skipped: side A starts at fold 2
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40, lip: 15, ret: 10);
        var a = tech.Sections[0].Ops;
        Panel("FoldOpGlob", a[0]).OfType<GButton>().Single(e => e.Tag == EGTag.SkipForBending).Action();
        // the panel a pick opens; its page builds WPF controls, so its Next/Prev actions (SetSection) are called
        object Pick(object obj) => typeof(Part).Assembly.GetType("Flux.FLoadingGlob").GetMethod("Make", [obj.GetType()]).Invoke(null, [obj]);
        tech.SimFrame = new FSimFrame(tech.Loading);
        // Fold 1 is skipped, so Next from the loading goes to a[1], side A's first fold made.
        CoreJobTests.Call(Pick(new FoldBGSelectProxy(tech)), "SetSection", 1);
        Assert.Same(a[1], tech.SimStage);
        // With the view on side A's fold, the selection opens this panel too.
        Assert.NotNull(Pick(BHub.Selection));                                   // the panel opens on side A
        CoreJobTests.Call(Pick(new FoldRotorSelectProxy(tech)), "SetSection", 1);
        // Next from side A goes to side B's first fold.
        Assert.Same(tech.Sections[1].Ops[0], tech.SimStage);
        tech.SimFrame = new FSimFrame(a[1]);
        // Back from side A's first fold made goes to the loading.
        CoreJobTests.Call(Pick(new FoldRotorSelectProxy(tech)), "SetSection", -1);
        Assert.Same(tech.Loading, tech.SimStage);
    }

    [Fact]
    public void Navigator_SkippedFoldPickedOpensItsPanel_Unskipped()
    {
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40, lip: 15);
        var op = tech.Sections[0].Ops[1];
        Panel("FoldOpGlob", op).OfType<GButton>().Single(e => e.Tag == EGTag.SkipForBending).Action();
        // A skipped fold is left out of the stages: the cycle is the plain tray's 29.5 s.
        Assert.DoesNotContain(op, tech.Stages);                                // left out of the timing, program and checks
        Assert.Equal(29.5, FTimeComputer.GetTotal(tech), 6);
        // its box in the navigator after fold 1's: played onto (or clicked) the view goes on to the turn to side B;
        // the box clicked again selects its fold
        int i = tech.IStages.IndexOf(op);
        // Stepping from the box before the skipped fold onto it lands on the turn to side B.
        tech.Frame = new SFrame(i - 1);
        tech.Frame = new SFrame(i);
        Assert.Same(tech.Rotations[0], tech.IStages[tech.Frame.Stage]);
        tech.IStages[i].OnClick();
        Panel("FoldOpGlob", BHub.Selection).OfType<GButton>().Single(e => e.Tag == EGTag.UnskipForBending).Action();
        // Unskipped, the fold adds its 2.5 s: 32.
        Assert.Equal(32, FTimeComputer.GetTotal(tech), 6);
    }

    [Fact]
    public void Navigator_StagesHeldTillASkipOrUnskipChangesThem()
    {
        // the navigator rebuilds whenever the list it holds is not the tech's (Navigator.cs: mStages != mRoot.IStages)
        var tech = Tray(mc: Shipped(), w: 300, h: 200, f: 40, lip: 15);
        var held = tech.IStages;
        Assert.True(held == tech.IStages);
        foreach (var tag in new[] { EGTag.SkipForBending, EGTag.UnskipForBending })
        {
            Panel("FoldOpGlob", tech.Sections[0].Ops[1]).OfType<GButton>().Single(e => e.Tag == tag).Action();
            Assert.True(held != tech.IStages);                  // rebuilt once
            held = tech.IStages;
            Assert.True(held == tech.IStages);                  // then held
            // The held list is the same as the navigator's stages.
            Assert.Equal<ISimStage>(tech.NavStages, held);
        }
        tech.Redraw(full: true);                                // checked again, nothing new found: held
        Assert.True(held == tech.IStages);
        var (mc, enw) = (tech.FMachine, tech.ENWToolName);
        var had = mc.GetToolInventory(enw, "ENW");
        mc.SetToolInventory(enw, [Tuple.Create(100, 1)]);       // the tools dialog (FoldAgent, ECmd.FoldTools)
        tech.InventoryChanged();
        mc.SetToolInventory(enw, had);                          // the shipped folder is shared by the tests
        Assert.True(held != tech.IStages && tech.IStages == tech.IStages);     // the sides now without a jaw: rebuilt once
    }

    [Fact]
    public void FoldPanel_SplitSideThenMergeGivesTheSidesBack()
    {
        var tech = Tray(w: 300, h: 200, f: 40, lip: 15);
        var sides = tech.Sections.Select(s => s.Ops.ToArray()).ToList();
        var op = tech.Sections[0].Ops[1];
        Panel("FoldOpGlob", op).OfType<GButton>().Single(e => e.Tag == EGTag.SplitSideHere).Action();
        Panel("FoldOpGlob", op).OfType<GButton>().Single(e => e.Tag == EGTag.MergeWithPrev).Action();
        // Splitting and then merging at the same fold gives back the same sides with the same ops.
        Assert.Equal(sides, tech.Sections.Select(s => s.Ops.ToArray()));
    }

    [Fact]
    public void Machine7K_MadeFromItsModel_RotorReachLimitsTheTurnCentre()
    {
        var old = FX.DataDir;
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(FX.DataDir, "mc", "7k"));
            File.WriteAllText(Path.Combine(FX.DataDir, "mc", "manifest.txt"), "7k|Fold|LTU 7K\nhf|Fold|HFlex\n");
            // MachineModel = 7K in the settings is what makes Machine.Get return a FoldMachine7K;
            // "hf" has no settings and stays plain.
            File.WriteAllText(Path.Combine(FX.DataDir, "mc", "7k", "settings.curl"), "MachineModel = 7K\nFoldHasRotor = true\n");
            MCIndex.Reload();
            Assert.IsNotType<FoldMachine7K>(Machine.Get("hf"));
            var mc = Assert.IsType<FoldMachine7K>(Machine.Get("7k"));
            var tech = Tray(mc: mc, w: 300, h: 200, f: 40);
            var r = tech.Rotations[0];
            r.To.GripType = FZCode.EGrip.EClaw;
            var y = (GTextBox)Panel("FRotateGlob", r).Single(a => a.Tag == EGTag.YOffset);
            // The offset maximum is the rotor's reach less the hub's Y, the push-in and 1 mm,
            // rounded.
            Assert.Equal(Math.Round(mc.RotorY.Max - r.To.Ops[0].HubAt0.Org.Y - r.To.DYPushIn - 1), y.Max, 6);
        }
        finally
        {
            Directory.Delete(FX.DataDir, true);
            FX.DataDir = old;
            MCIndex.Reload();
        }
    }
}
