using System.Reflection;

namespace Flux.Tests;

public class BendTests
{
    const string Tools = "punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2,50x1,20x2,10x1\n"
                       + "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2,50x1,20x2,10x1";

    static BendMachine Brake() => new() { SHDict = new() { [SH.TableLength] = 1000f },
                                          Inventory = BToolLibrary.Parse(Tools.Split('\n')) };

    // a flat of 200 along the bends, bend lines (90°, r 2, t 2, k 0.4) at the given distances across
    static Part MakePart(double width, params (double Y, double Angle, bool Hem)[] bends) => MakePart(Brake(), width, bends);
    static Part MakePart(BendMachine brake, double width, params (double Y, double Angle, bool Hem)[] bends)
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, width));
        foreach (var (y, a, hem) in bends)
        {
            var l = new E2Bendline([new Point2(0, y), new Point2(200, y)], a, 2, 2) { KFactor = 0.4 };
            if (hem) l.IsFlatBend = true;
            dwg.Entities.Add(l);
        }
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, brake));
        return part;
    }

    // U-channel 30 / 100 / 30 outside: setback 4, allowance pi/2 * 2.8, deduction 3.602
    const double Ded = 3.6018, Edge = 30 - 4 + 2.1991, Flat = 160 - 2 * Ded;
    static BendTech UChannel() => UChannel(Brake());
    static BendTech UChannel(BendMachine brake) => MakePart(brake, Flat, (Edge, Math.PI / 2, false), (Flat - Edge, Math.PI / 2, false)).BendTech;

    // the program's internal panels and tables, reached by name
    static object New(string name, params object[] args)
        => Activator.CreateInstance(typeof(Part).Assembly.GetType("Flux." + name, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

    [Fact]
    public void UChannel_DeductionFlatLengthToolsAndOrder()
    {
        var tech = UChannel();
        Assert.Equal(2, tech.Ops.Count);
        Assert.All(tech.Ops, op => Assert.Equal(Ded, op.Deduction, 3));
        Assert.Equal(Flat, 30 + 100 + 30 - tech.Ops.Sum(a => a.Deduction), 3);
        Assert.All(tech.Ops, op => { Assert.Equal("P88", op.UsedPunch?.Name); Assert.Equal("V12", op.UsedDie?.Name); });
        Assert.Equal(0, tech.ErrorCount);
        Assert.True(tech.SetSequence([tech.Ops[1], tech.Ops[0]], true));
        Assert.Equal(200, tech.Ops[0].BendLength, 6);
        Assert.True(tech.Ops[0].BendingForce > 0);
    }

    // the 200 x 100 plate with 20 wide slots from its top down to y 30 (or the outline given), bent at (0,50)-(200,50) (or (0,y)-(length,y)) 90° up, r 2, t 2, k 0.4
    static Part Notched(params double[] slots)
        => Notched([new(0, 0), new(200, 0), new(200, 100), .. slots.Reverse().SelectMany(x => new Point2[] { new(x + 20, 100), new(x + 20, 30), new(x, 30), new(x, 100) }), new(0, 100)]);
    static Part Notched(Point2[] outline, double y = 50, double length = 200)
    {
        var dwg = new Drawing2();
        dwg.Add(new Pline(outline).Close());
        dwg.Entities.Add(new E2Bendline([new Point2(0, y), new Point2(length, y)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
        return new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
    }

    // the first stroke's values in the program (GenAllOutputs writes it behind its licence check)
    static Dictionary<string, string> NC(BendTech tech)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, tech.MakeProgram());
        var v = new BNCReader(file).Bends[0].Values;
        File.Delete(file);
        return v;
    }

    [Fact]
    public void NotchedBend_LengthAndForceAreOfThePiecesOnThePart()
    {
        foreach (var (slots, spans, force) in new (double[], double[], string)[] { ([90], [90, 90], "34.1"), ([50, 130], [50, 60, 50], "30.3"), ([40], [40, 140], "34.1"), ([], [200], "37.9") })
            foreach (var remade in new[] { false, true })
            {
                var part = Notched(slots);
                if (remade)
                {   var editor = new PartEditor(part);
                    editor.ShowModel();                                     // key 3
                    part.Model.Flexes.First().KFactor = 0.4;                // E3FlexGlob's K row drops the flat
                    editor.ShowDrawing();                                   // key 2: the flat made again from the model
                }
                Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));   // B: PartEditor.ShowBending (its Hourglass is WPF)
                var op = part.BendTech.Ops.Single();
                var nc = NC(part.BendTech);
                Assert.Equal((spans.Sum().ToString(), force), (nc["L"], nc["F"]));
                // the op's panel (BendOpGlob.GetTips reaches UI's static init, WPF): the spans and the press force it shows
                Assert.Equal(spans, op.UnmergedXSpans.Select(a => Math.Round(a.Length, 6)));
                Assert.Equal(double.Parse(force, System.Globalization.CultureInfo.InvariantCulture), op.BendingForce, 1);
            }
    }

    [Fact]
    public void NotchedBend_BackgaugeIsSetToThePartsEdge()
    {
        Point2[] bottom = [new(0, 0), new(90, 0), new(90, 70), new(110, 70), new(110, 0), new(200, 0), new(200, 100), new(0, 100)];
        Point2[] zone = [new(0, 0), new(200, 0), new(200, 100), new(110, 100), new(110, 49), new(90, 49), new(90, 100), new(0, 100)];  // the slot ends in the bend zone
        Point2[] lip = [new(0, 0), new(90, 0), new(90, 47), new(110, 47), new(110, 0), new(200, 0), new(200, 100), new(0, 100)];     // a 3 mm lip at the line's middle, 50 at the fingers
        Point2[] cut = [new(0, 0), new(200, 0), new(200, 100), new(110, 100), new(110, 40), new(90, 40), new(90, 100), new(0, 100)];  // bent at y 30: the long flange 70, 10 at the middle
        Point2[] back = [new(0, 0), new(200, 0), new(200, 100), new(0, 100), new(0, 30), new(170, 30), new(170, 20), new(0, 20)];    // a slot open to the side under both fingers: the edge behind it
        Point2[] front = [new(0, 0), new(200, 0), new(200, 70), new(30, 70), new(30, 80), new(200, 80), new(200, 100), new(0, 100)]; // the same in the other flange, gauged there
        foreach (var (part, y) in new[] { (Notched(90), 50), (Notched(30, 90, 150), 50), (Notched(bottom), 50), (Notched(zone), 50), (Notched(lip), 50), (Notched(cut, 30), 30), (Notched(back), 50), (Notched(front), 50), (Notched(), 50) })
        {
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));   // B: PartEditor.ShowBending (its Hourglass is WPF)
            Assert.Equal($"{y}", NC(part.BendTech)["X"]);                    // the part's edge, not the notch's bottom
            var sheet = (FXRotTableData)New("BSheet", part.BendTech);       // the bend's CNC table: the guard's box over the long flange, measured where the fingers stand too
            Assert.Equal((100 - y) * Math.Sin(Math.PI / 4) + 2, Convert.ToDouble(sheet.GetData(Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "BoxHeight"), 0)), 6);
            Assert.False(part.BendTech.Ops[0].ErrFlangeTooNarrow);           // no short flange in the notch, nor at the lip (BendMountsGL's tool check)
        }
    }

    [Fact]
    public void Bending_AfterTheOutlineIsEdited_IsMeasuredOnTheNewOutline()
    {
        MCIndex.Reload();
        var part = Notched([new(0, 0), new(200, 0), new(200, 100), new(0, 100)], 30);
        var sketch = new Layer2("1", Color32.Black, ELType.Normal, Layer2.EUse.Construction);
        part.Dwg.Layers.Add(sketch);
        part.Dwg.Entities.Add(new E2Pline(Pline.MakeRectangle(0, -20, 200, 150)) { Layer = sketch });   // a bigger outline sketched on a construction layer
        part.Dwg.Layers.Insert(0, new Layer2("Defpoints", Color32.Black, ELType.Normal, Layer2.EUse.Normal));   // an unused layer first, as a DXF brings
        var editor = new PartEditor(part);
        void B(string x, double flange)                                 // PartEditor.ShowBending's call (its Hourglass is WPF): X, the guard's box over the long flange
        {   Assert.Equal(EResult.OK, part.DoSwitchToBending());
            Assert.Equal(x, NC(part.BendTech)["X"]);
            var sheet = (FXRotTableData)New("BSheet", part.BendTech);
            Assert.Equal(flange * Math.Sin(Math.PI / 4) + 2, Convert.ToDouble(sheet.GetData(Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "BoxHeight"), 0)), 6);
        }
        B("30", 70);
        var tech = part.BendTech;
        editor.ShowDrawing();                                           // key 2, the layers dialog's "Delete unused" (its window is WPF),
        part.Dwg.Layers.RemoveIf(a => part.Dwg.Entities.All(e => e.Layer != a));   // B with the outline as it was: the bending kept as it stands
        B("30", 70);
        Assert.Same(tech, part.BendTech);
        part.Dwg.Entities.Remove(part.Dwg.E2PlinesStd.Single());        // the outline replaced by the rectangle 200x60: the long flange 30
        part.Dwg.Add(Pline.MakeRectangle(0, 0, 200, 60));
        B("30", 30);
        part.Dwg.Layers[0].Use = Layer2.EUse.Construction;              // the layers dialog's Use: the sketch is the outline (the gauged flange 50, the long one 120)
        sketch.Use = Layer2.EUse.Normal;
        B("50", 120);
    }

    // each bend's X in the program and the part's edge behind the die as the bend starts (its planes posed on the brake,
    // the bend line on the die's centre line)
    internal static void GaugedBehind(BendTech tech, params double[] xs)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, tech.MakeProgram());
        var nc = new BNCReader(file).Bends;
        File.Delete(file);
        foreach (var op in tech.Ops)
        {
            var pose = op.GetPoseSheet(0);
            Assert.Equal(xs[op.SeqNo], double.Parse(nc[op.SeqNo].Values["X"], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(xs[op.SeqNo], pose.Entities.OfType<E3Plane>().Max(e => e.EnumMeshes().SelectMany(m => m.Pts).Max(p => (p * pose[e].XfmToMC).Y)), 6);
        }
    }

    [Fact]
    public void Flip_TurnsThePartRoundOnTheBrakeAndItsGaugeGoesWithIt()
    {
        MCIndex.Reload();
        var tech = MakePart(BendMachine.Default, 100, (30, Math.PI / 2, false)).BendTech;   // B on the default machine
        tech.SimOp = tech.Ops[0];
        GaugedBehind(tech, 30);                                             // the 30 flange behind, the base in front
        var wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(new BendOpGlob(tech.Ops[0]), "FlipOp"));
        Assert.IsType<FileNotFoundException>(wpf.InnerException);          // the op panel's Flip: its refresh (WPF)
        GaugedBehind(tech, 70);                                             // turned round: the base behind
        wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(New("BGGlob", new BGSelectProxy(tech, 0)), "FlipPart"));
        Assert.IsType<FileNotFoundException>(wpf.InnerException);          // the backgauge panel's Flip part: DataToScreen (WPF)
        GaugedBehind(tech, 30);
        GaugedBehind(MakePart(BendMachine.Default, 100, (25, Math.PI / 2, false), (75, Math.PI / 2, false)).BendTech, 25, 25);   // the U
        GaugedBehind(MakePart(BendMachine.Default, 100, (30, -Math.PI / 2, false)).BendTech, 30);                                // down
        GaugedBehind(MakePart(BendMachine.Default, 100, (10, Math.PI / 2, false)).BendTech, 90);   // a flange short of the die's safety depth: turned round
        var cell = MakePart((BendMachine)Machine.Get("3"), 100, (30, Math.PI / 2, false)).BendTech;
        GaugedBehind(cell, 30);
        Assert.True(cell.Ops[0][EBPhase.ThickSideIn].RobotPose(1).TipCS.Org.Y < 0);   // the robot holds the base, in front
    }

    [Fact]
    public void Flip_TurnsTheNotchedPartRoundWithItsBendOnItsToolsAndTheFingersAtTheBendsQuarters()
    {
        foreach (var flip in new[] { "FlipOp", "FlipPart" })               // the op panel's Flip, the backgauge panel's Flip part
        {
            var part = Notched(new Point2[] { new(0, 0), new(200, 0), new(200, 100), new(20, 100), new(20, 30), new(0, 30) });   // a corner notch: the line on the part from x 20
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));   // B: the line and its tools at -80..100 on the table, fingers at -35 and 55
            var op = part.BendTech.Ops[0];
            var wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(flip == "FlipOp" ? new BendOpGlob(op) : New("BGGlob", new BGSelectProxy(part.BendTech, 0)), flip));
            Assert.IsType<FileNotFoundException>(wpf.InnerException);      // its refresh (WPF)
            var pose = op.GetPoseSheet(0);
            double[] x(IEnumerable<E3Thick> es) { var a = es.SelectMany(e => e.EnumMeshes().SelectMany(m => m.Pts).Select(p => Math.Round((p * pose[e].XfmToMC).X, 6))).ToList(); return [a.Min(), a.Max()]; }
            op.Validate();                                                  // turned round about its line, which stays on its tools
            Assert.Equal([-80, 120, -80, 100, -80, 100, -35, 55, 0], [.. x(pose.Entities.OfType<E3Plane>()), .. x(pose.Entities.OfType<E3Flex>()), op.Setup.Mounts[0].XSpan.Min,
                         op.Setup.Mounts[0].XSpan.Max, Math.Round(op.Gauges[0].R, 6), Math.Round(op.Gauges[1].R, 6), part.BendTech.ErrorCount]);
        }
    }

    [Fact]
    public void Backgauge_FingersStandOnThePartAndGaugeTheDeepestEdgeAtThem()
    {
        MCIndex.Reload();
        Part Tabs(double x)                                                 // 300 x 100, past the line y 70 only the tabs at x 0..x and 260..300
            => Notched([new(0, 0), new(300, 0), new(300, 100), new(260, 100), new(260, 50), new(x, 50), new(x, 100), new(0, 100)], 70, 300);
        foreach (var (part, gauge, flipped) in new[] { (Notched(new Point2[] { new(0, 0), new(200, 20), new(200, 100), new(0, 100) }), ("45", "-50", "50"), ("50", "-50", "50")),   // the back edge 45 and 35 away at the fingers
                                                       (Tabs(100), ("30", "-75", "110"), ("70", "-110", "75")),        // the quarter off the part moved onto the tab, turned round with the part
                                                       (Tabs(40), ("30", "-110", "110"), ("70", "-110", "110")) })     // both at a tab's end: the base's edge 70 away, not the cut's 20
        {
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, BendMachine.Default));   // B
            var nc = NC(part.BendTech);
            Assert.Equal((gauge, 0), ((nc["X"], nc["R1"], nc["R2"]), part.BendTech.ErrorCount));
            var wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(New("BGGlob", new BGSelectProxy(part.BendTech, 0)), "AutoPlace"));
            Assert.IsType<FileNotFoundException>(wpf.InnerException);      // the backgauge panel's Auto place: DataToScreen (WPF)
            nc = NC(part.BendTech);
            Assert.Equal(gauge, (nc["X"], nc["R1"], nc["R2"]));
            wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(New("BGGlob", new BGSelectProxy(part.BendTech, 0)), "FlipPart"));
            Assert.IsType<FileNotFoundException>(wpf.InnerException);      // Flip part: the other side behind, as the op panel's Flip puts it
            nc = NC(part.BendTech);
            Assert.Equal(flipped, (nc["X"], nc["R1"], nc["R2"]));
        }
    }

    [Fact]
    public void Backgauge_ADraggedFingerGaugesTheEdgeWhereItStands()
    {
        MCIndex.Reload();
        foreach (var (outline, to, x) in new[] { (new Point2[] { new(0, 0), new(30, 0), new(30, 20), new(170, 20), new(170, 0), new(200, 0), new(200, 100), new(0, 100) }, -90.0, "50"),  // B: X 30 at the notch's bottom, 50 at -90
                                                 (new Point2[] { new(0, 0), new(200, 20), new(200, 100), new(0, 100) }, 90.0, "49"),       // B: X 45, the back edge 49 away at +90
                                                 // the back flange's wings past the line's ends, the front flange cut down to 15 at its right end: at -120, over the
                                                 // right wing, its back edge 50 away, not the wing's side 10; turned round, the finger there gauges the front flange's 150 at its left end
                                                 (new Point2[] { new(-50, 0), new(250, 0), new(250, 40), new(200, 40), new(200, 65), new(170, 65), new(170, 200), new(0, 200), new(0, 40), new(-50, 40) }, -120.0, "50") })
        {
            var part = Notched(outline);
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, BendMachine.Default));   // B
            var op = part.BendTech.Ops[0];
            ViewTests.Show(new Scene(new BendTechVM(part.BendTech), new Bound3(-200, -100, 0, 200, 200, 100)) { Viewpoint = Viewpoint.Top });
            void Drag(double x, double y)                                   // finger 1 dragged in the table's plane (BGGlob.OnMouseOverVM's dragger; its Glob.Refresh at the end is WPF)
            {   var at = op.MappingPt + op.Gauges[0].Vec;
                New("BGDragger", op, 0, new PlaneDef(at, at + Vector3.XAxis, at + Vector3.YAxis), true, (Action)(() => { }));
                GLMouse.ButtonDown(false, Lux.WorldToPixel(at));
                var px = Lux.WorldToPixel(new Point3(op.MappingX + x, y, at.Z));
                GLMouse.MoveTo(px);
                GLMouse.ButtonUp(false, px);
            }
            try
            {
                Drag(to, op.Gauges[0].Vec.Y);                               // along the table
                var panel = New("BGGlob", new BGSelectProxy(part.BendTech, 0));
                var wpf = Assert.Throws<TargetInvocationException>(() => panel.GetType().GetProperty("NSurface", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, 0));
                Assert.IsType<FileNotFoundException>(wpf.InnerException);  // the backgauge panel's surface chosen: Glob.Refresh (WPF)
                var nc = NC(part.BendTech);
                Assert.Equal((x, $"{to}"), (nc["X"], nc["R1"]));
                Drag(to, 17);                                               // let go at 17: it snaps at the depths where it stands, 50/35 (49/34; 50/35, 150/135), not at B's places' 30/15 (45/30) nor at the wing's side 10 or the cut's 15/0
                Assert.Equal(17, op.Gauges[0].Vec.Y, 6);
            }
            finally { Lux.UIScene = null; BHub.ClearSelection(); }
        }
    }

    [Fact]
    public void HoleAcrossBend_IsOffTheLengthAndTheGauge()
    {
        foreach (var remade in new[] { false, true })
        {
            var part = Notched();
            part.Dwg.Add(Pline.MakeRectangle(90, 30, 110, 70));             // the 20 x 40 hole across the line
            if (remade) { var editor = new PartEditor(part); editor.ShowModel(); part.Model.Flexes.First().KFactor = 0.4; editor.ShowDrawing(); }   // keys 3, 2
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));   // B
            var nc = NC(part.BendTech);
            Assert.Equal(("180", "34.1", "50"), (nc["L"], nc["F"], nc["X"]));
            var sheet = (FXRotTableData)New("BSheet", part.BendTech);
            Assert.Equal(50 * Math.Sin(Math.PI / 4) + 2, Convert.ToDouble(sheet.GetData(Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "BoxHeight"), 0)), 6);
        }
    }

    [Fact]
    public void HoleInTheGaugedFlange_IsNotThePartsEdge()
    {
        MCIndex.Reload();
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 600, 400));
        dwg.Add(Pline.MakeRectangle(280, 205, 320, 245));                  // the 40 x 40 hole in the 350 flange
        dwg.Entities.Add(new E2Bendline([new Point2(0, 50), new Point2(600, 50)], Math.PI / 2, 2, 3) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = 3, MatlName = "Steel" };
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, BendMachine.Default));   // B
        var sheet = (FXRotTableData)New("BSheet", part.BendTech);           // the guard's box over the 350 flange
        Assert.Equal(350 * Math.Sin(Math.PI / 4) + 3, Convert.ToDouble(sheet.GetData(Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "BoxHeight"), 0)), 6);
        var wpf = Assert.Throws<TargetInvocationException>(() => CoreJobTests.Call(new BendOpGlob(part.BendTech.Ops[0]), "FlipOp"));
        Assert.IsType<FileNotFoundException>(wpf.InnerException);          // the op panel's Flip: its refresh (WPF)
        GaugedBehind(part.BendTech, 350);                                   // the NC and the simulation: the edge, not the hole
    }

    [Fact]
    public void DxfOutlineOfLines_IsThePartsEdgeForTheGaugeAndTheBox()
    {
        MCIndex.Reload();                                                   // the 200 x 100 plate drawn in LINEs, the one at y 30 made a bend line
        static string Line(double x0, double y0, double x1, double y1) => $"0\nLINE\n8\n0\n10\n{x0}\n20\n{y0}\n11\n{x1}\n21\n{y1}\n";
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "lines.dxf");
        File.WriteAllText(file, "0\nSECTION\n2\nENTITIES\n" + Line(0, 0, 200, 0) + Line(200, 0, 200, 100) + Line(200, 100, 0, 100) + Line(0, 100, 0, 0)
                              + Line(0, 30, 200, 30) + "0\nENDSEC\n0\nEOF\n");
        var part = FX.LoadPart(file);
        Directory.Delete(Path.GetDirectoryName(file), true);
        part.Thickness = 2;
        var line = part.Dwg.E2Plines.Single(a => a.Pline.Nodes.All(p => p.Y == 30));
        part.Dwg.ToBendLine(line, line.Pline.Segs.First());                // the line's panel
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, BendMachine.Default));   // B
        var sheet = (FXRotTableData)New("BSheet", part.BendTech);           // the guard's box over the 70 flange
        Assert.Equal(70 * Math.Sin(Math.PI / 4) + 2, Convert.ToDouble(sheet.GetData(Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "BoxHeight"), 0)), 6);
        Assert.Equal(("70", 0), (NC(part.BendTech)["X"], part.BendTech.ErrorCount));   // gauged at the edge drawn in lines
    }

    [Fact]
    public void Backgauge_FlatEdgeFirstThenTheBentFlangesOuterFace()
    {
        var tech = UChannel();
        var first = tech.Ops[0].Gauges;
        Assert.Equal(2, first.Length);
        Assert.Equal(Edge, first[0].X, 3);                                  // flat: to the flange's edge (the web in front)
        Assert.Equal(-50, first[0].R, 3);                                    // fingers at 1/4 and 3/4 of the span (table centre 0)
        Assert.Equal(50, first[1].R, 3);
        tech.Ops[1].IsFlipped = true;                                        // turned round: the web and the first flange behind
        tech.Ops[1].DoPositionGauges();
        Assert.Equal(100 - 4 + 2.1991, tech.Ops[1].Gauges[0].X, 3);         // to the outside of the first flange
    }

    [Fact]
    public void Sequence_HemPrebendMustComeBeforeItsFlattening()
    {
        var tech = MakePart(100, (20, 0, true)).BendTech;
        var pre = tech.Ops.Single(a => a.PrebendOf != null);
        var hem = tech.Ops.Single(a => a.Kind == EBendKind.Flat);
        Assert.Equal([pre, hem], tech.Ops);
        Assert.False(tech.SetSequence([hem, pre], true));
        Assert.False(tech.SetSequence([pre], false));
        Assert.Equal(0, hem.Springback);
    }

    [Fact]
    public void Group_RegroupedHemsArePreBentInOneStrokeOverAllTheirLines()
    {
        var dwg = new Drawing2();                                           // the 200 x 100 plate slotted at x 90..110 down to y 30, hemmed at y 80 on both sides
        dwg.Add(new Pline([new(0, 0), new(200, 0), new(200, 100), new(110, 100), new(110, 30), new(90, 30), new(90, 100), new(0, 100)]).Close());
        foreach (var (x0, x1) in new[] { (0.0, 90.0), (110.0, 200.0) })
            dwg.Entities.Add(new E2Bendline([new Point2(x0, 80), new Point2(x1, 80)], Math.PI / 2, 2, 2) { KFactor = 0.4, IsFlatBend = true });
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));
        var tech = part.BendTech;
        var hems = tech.Ungroup(tech.Ops.Single(a => a.IsHem));            // BendOpGlob's Ungroup
        foreach (var hem in hems) { tech.RemovePreBend(hem); tech.AddPreBend(hem); }   // its Pre-bending off and on: a pre-bend of each
        Assert.NotNull(tech.Group(hems, false));                            // BendOpsGlob's Group
        var one = tech.Ops.Single(a => a.IsHem);
        var pre = tech.Ops.Single(a => a.PrebendOf != null);
        Assert.Same(one, pre.PrebendOf);
        Assert.Equal(one.Lines, pre.Lines);
        tech.AutoSequence();
        Assert.Equal([pre, one], tech.Ops);
    }

    [Fact]
    public void HemPanel_ADownHemsInteriorPrebendAngleTypedKeepsItDown()
    {
        var hem = new E2Bendline([new Point2(0, 20), new Point2(200, 20)], -Math.PI / 2, 2, 2) { KFactor = 0.4, IsFlatBend = true };   // pre-bent -45°
        var pre = CoreJobTests.Panel((Glob)New("E2BendlineGlob", hem)).Single(e => e.Tag == EGTag.PrebendAngle);
        using (new PropMemo(FX.Env, nameof(FX.Env.UseExteriorAngle), false))
        {
            Assert.Equal(135, (double)pre.Value, 9);                        // the interior angle shown
            Record.Exception(() => pre.Value = 120.0);                      // 120 typed (then the panel's refresh: WPF)
            Assert.Equal(-Math.PI / 3, hem.PrebendAngle, 9);
        }
    }

    [Fact]
    public void Mounts_ComposedFromFreeStockWithFewestPieces()
    {
        var tech = UChannel();
        var punch = tech.Inventory.Punches.Single();
        var setup = new BendSetup(tech);
        var m = BendMount.Compose(punch, setup, null, 165);
        Assert.Equal([100.0, 50, 20], m.Pieces.Select(a => a.Length));      // exact 165 impossible: 170 in 3 pieces
        setup.Mounts.Add(m);
        Assert.Null(BendMount.Compose(punch, setup, null, 140));           // 130 left in stock
        Assert.Equal(130, BendMount.Compose(punch, setup, null, 125).Length);
    }

    [Fact]
    public void Mounts_AHolderTurnedRoundTurnsTheBladeLockedToIt()
    {
        var tech = UChannel();
        var lib = BToolLibrary.Parse(["adapter H height=50 pieces=100x1", "punch B height=100 angle=88 radius=1 width=26 pieces=100x1"]);
        (lib.Tools[0].BottomValency, lib.Tools[1].TopValency) = (EBValency.Window, EBValency.Blade);
        var setup = new BendSetup(tech);
        var (holder, blade) = (BendMount.Compose(lib.Tools[0], setup, null, 100), BendMount.Compose(lib.Tools[1], setup, null, 100));
        blade.LockedMount = holder;                                         // the blade hangs in the holder's window
        setup.Mounts.AddM(holder, blade);
        holder.DoFlip();                                                    // the holder's panel: Flip (BendMountGlob.FlipTool)
        Assert.Equal((true, true), (holder.IsFlipped, blade.IsFlipped));
        blade.DoFlip();
        Assert.Equal((false, false), (holder.IsFlipped, blade.IsFlipped));
    }

    [Fact]
    public void Mounts_ADieWithItsVOffItsAxisTurnsRoundAndStaysTurnedWhenChanged()
    {
        var tech = UChannel();
        var dies = BToolLibrary.Parse(["die S12 height=60 angle=88 v=12 radius=1.5 pieces=100x2", "die S16 height=60 angle=88 v=16 radius=1.5 pieces=100x2"]).Tools;
        foreach (BDie d in dies) { d.YShift = 3; tech.Inventory.Tools.Add(d); }
        var setup = tech.Ops[0].Setup;
        BendSetup.ReplaceTools(tech, setup.Mounts.Where(a => a.Tool is BDie).ToList(), dies[0]);  // the mount panel's ChangeTool
        var die = setup.Mounts.Single(a => a.Tool is BDie);
        Assert.True(die.CanFlip);                                           // the panel offers Flip (BendMountGlob.FlipTool)
        die.DoFlip();
        BendSetup.ReplaceTools(tech, [die], dies[1]);
        Assert.True(setup.Mounts.Single(a => a.Tool is BDie).IsFlipped);
    }

    [Fact]
    public void Simulation_PosesThroughTheStepsOfAStage()
    {
        var tech = UChannel();
        var op = tech.Ops[0];
        Assert.True(tech.SimulateTo(EBPhase.BGMotion, 0.5));
        Assert.Equal(op.Gauges[0].X / 2, tech.PoseAt(tech.Frame).BGX, 6);
        Assert.True(tech.SimulateTo(EBPhase.Bend, 1));
        var bent = tech.PoseAt(tech.Frame);
        Assert.Equal(op.Angle + op.Springback, bent.Angles[0], 9);
        Assert.True(op.Springback > 0);
        Assert.True(tech.SimulateTo(EBPhase.Release, 1));
        Assert.Equal(op.Angle, tech.PoseAt(tech.Frame).Angles[0], 9);
        tech.Frame = new SFrame(1, 0, 0);
        Assert.Equal([op.Angle, 0], tech.PoseAt(tech.Frame).Angles);
        Assert.False(tech.SimulateTo(EBPhase.Pickup));
    }

    [Fact]
    public void Output_WritesThePlainProgramOfTheSequence()
    {
        var tech = UChannel();
        var dir = Directory.CreateTempSubdirectory().FullName;
        tech.Settings.Outputs.BendCodeDestination = dir;
        var file = Path.Combine(dir, "p.bnc");                               // the program as GenAllOutputs writes it
        File.WriteAllText(file, tech.MakeProgram());                         // past the licence check
        var nc = new BNCReader(file);
        Assert.Equal(2, nc.Tools.Count);
        Assert.Equal(["1", "2"], nc.Bends.Select(a => a.Tag));
        Assert.Equal(Edge.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), nc.Bends[0].Values["X"]);
        Directory.Delete(dir, true);
    }
    [Fact]
    public void AcbLasersAndBackgaugeRetract()
    {
        var op = UChannel().Ops[0];                                          // span -100..100 on a 1000 table
        op.SetMappingX(300);
        Assert.Equal(300 - 50, op.ACB.GetPosition(ELCBPhase.Measure, ELCBWhich.Front), 6);    // a quarter in from each end
        Assert.Equal(300 + 50, op.ACB.GetPosition(ELCBPhase.Measure, ELCBWhich.Back), 6);
        var panel = New("ACBSettingsGlob", new ACBSelectProxy(op.Tech));  // its remove position typed 600 (NC X): SetP gives 600 - 500
        op.ACB.SetPosition(ELCBPhase.Standby, ELCBWhich.SwitchFront_RetractBack, 600 - 500, LCBPos.ECoord.Extern);
        Assert.Equal(600, (double)panel.GetType().GetProperty("RemovePosX", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel), 6);
        var g = op.Gauges[0];
        Assert.Equal(250, g.R, 6);                                          // the fingers moved with the part
        Assert.True(op.SetBGRetractStr(0, 1, "0,5,2") && op.SetBGRetractStr(0, 0, "3"));
        Assert.False(op.SetBGRetractStr(0, 2, "1,x"));
        Assert.Equal((2, 8f, 2f), (op.BGTrajectorySteps, g.Pullback.Y, g.Pullback.Z));
        g.SetPullback(g.Pullback, false);                                   // one move of the whole retraction
        Assert.Equal((1, "0,8,2"), (op.BGTrajectorySteps, op.GetBGRetractStr(0, 0)));
    }

    [Fact]
    public void Setups_MergeShiftedWithinStockAndUnusedStationsRemoved()
    {
        var tech = UChannel();
        var a = tech.Ops[0].Setup;
        BendSetup Short(int len)
        {
            var s = new BendSetup(tech);
            s.Mounts.Add(BendMount.Compose(tech.Inventory.Punches.Single(), s, null, len));
            s.Mounts.Add(BendMount.Compose(tech.Inventory.Dies.Single(), s, null, len));
            return s;
        }
        var b = Short(70);
        tech.Ops[1].DoAssignSetup(b, 0);
        var tooler = new BendTooler(tech);
        Assert.Null(tooler.TryMergeSetups(a, b, false, out var r));         // b's mounts overlap a's at the centre
        Assert.Equal(EResult.Failed, r);
        Assert.Null(tooler.TryMergeSetups(a, Short(100), true, out _));     // three 100 pieces, two in stock
        Assert.Same(a, tooler.TryMergeSetups(a, b, true, out r));
        Assert.Equal(100 + BendSetup.StationGap + 35, a.Mounts.Last().MountPt.X, 6);
        Assert.Equal((a, 1, 185.0), (tech.Ops[1].Setup, tech.Ops[1].NStation, tech.Ops[1].MappingX));
        Assert.False(tech.Ops[1].TrySetup(a, 0, false, false));            // moved with its station: out of the first
        tech.Ops[1].SetMappingX(0);
        Assert.True(tech.Ops[1].TrySetup(a, 0, false, false));
        a.RemoveUnusedMounts();
        Assert.Equal(2, a.Mounts.Count);
        Assert.All(tech.Ops, op => Assert.Equal(0, op.NStation));
    }

    [Fact]
    public void BGPlacer_SidesSurfacesFlipAndFingerCrashes()
    {
        var tech = UChannel();
        var op = tech.Ops[0];
        var p = new BGPlacer(tech, false);
        (int, double, double) At() => (op.Gauges[0].NSurface, Math.Round(op.Gauges[0].X, 3), op.Gauges[0].Z);
        Assert.True(p.AutoPlace(op));
        Assert.Equal((0, Math.Round(Edge, 3), 0), At());                                   // the flange's edge first, lowest surface
        Assert.True(p.AutoPlace());
        Assert.Equal((1, Math.Round(Edge - 15, 3), -10), At());                            // the step: 15 back, 10 up
        Assert.True(p.AutoPlace() && p.AutoPlace());
        Assert.Equal((1, Math.Round(Flat - Edge - 15, 3), -10), At());
        Assert.False(p.AutoPlace());
        op.IsFlipped = true;
        Assert.True(p.AutoPlace(op));
        Assert.Equal(Flat - Edge, op.Gauges[0].X, 6);                       // turned round: the other edge first
        var test = () => tech.Crasher.TestFrameSpecific(new SFrame(op, EBPhase.BGMotion, 0), tech.CrashState, NBendCrash.ETest.Gauges);
        test();
        Assert.Equal([false, false], tech.CrashState.Gauges);
        op.Gauges[0].Set(new Vector3(op.Gauges[0].Vec.X, 12, 0), double.NaN);  // die safety 6 + 1.5 + 5
        op.Gauges[1].Set(op.Gauges[0].Vec + new Vector3(29, 50, 0), double.NaN); // closer than a finger's width
        test();
        Assert.Equal([true, true], tech.CrashState.Gauges);
    }

    [Fact]
    public void BendAidsShareTheSpanAndClampsStayBetweenNeighbours()
    {
        var tech = UChannel();                                              // span -100..100 on a 1000 table
        var bm = tech.BMachine;
        bm.BendAids = [new() { XExtent = new(-40, 40) }, new() { XExtent = new(-150, 150) }, new() { Kind = BendAidDef.EKind.Follow }];
        var op = tech.Ops[0];
        op.BAPlacer.DoPlace();
        var p = op.BAPos;
        Assert.Equal((-50.0, true, 0.0), (p[0].X, p[0].Enabled, p[0].Z));  // the middle of its half of the span
        Assert.Equal((50.0, false, -100.0), (p[1].X, p[1].Enabled, p[1].Z)); // sticks out of the span: lowered, off
        Assert.True(p[2].Enabled);
        bm.ClampCount = 3;                                                  // 100 wide, 450 apart on the short table
        var setup = op.Setup;
        Assert.Equal([-500f, -50f, 400f], setup.ClampPos);
        var c = setup.ClampProxies[1];
        Assert.Equal((-400.0, 300.0), (c.MinPosition, c.MaxPosition));
        c.Move(-50, 1000);
        Assert.Equal(300f, setup.ClampPos[1]);
    }

    [Fact]
    public void ZBend_OnlyOppositeParallelBendsMakeOneStroke()
    {
        var u = UChannel();
        Assert.Null(u.Group(u.Ops, true));                                  // both bent up: no Z-bend
        var tech = MakePart(100, (40, Math.PI / 2, false), (50, -Math.PI / 2, false)).BendTech;
        var z = tech.Group([.. tech.Ops], true);
        Assert.Equal(EBendKind.ZBend, z.Kind);
        Assert.True(Assert.Single(tech.Ops).IsZBend);
        Assert.Equal(2, tech.Ungroup(z).Count);
        Assert.Equal(EBendKind.Bend, z.Kind);
    }

    [Fact]
    public void ACB_CombinedLaserSetTraceLengthAndSensorRange()
    {
        var op = UChannel().Ops[0];
        var acb = op.ACB;
        acb.SetPosition(ELCBPhase.Measure01, ELCBWhich.SwitchFront_RetractBack, -30, LCBPos.ECoord.Intern);
        Assert.Equal(op.MappingX - 30, acb.GetPosition(ELCBPhase.Measure, ELCBWhich.ExtractFront), 6);
        acb.SetPosition(ELCBPhase.Measure, ELCBWhich.Front, -60, LCBPos.ECoord.Intern);
        acb.SetPosition(ELCBPhase.Measure, ELCBWhich.Back, 500, LCBPos.ECoord.Intern);
        Assert.Equal(160, acb.GetTraceLength(1), 6);                        // -60 to the bend's end at 100
        Assert.False(new BSensorPair("S40", 40).CheckThicknessAndAngle(op).over);   // t 2 within 40/20
        var (_, over, minAngle) = new BSensorPair("S20", 20).CheckThicknessAndAngle(op);
        Assert.True(over && !minAngle);
    }

    [Fact]
    public void DeferTechNotify_SendsEachNoticeOnceAtTheOutermostEnd()
    {
        var tech = UChannel();
        var got = new List<EProp>();
        tech.PWatch((_, p) => got.Add(p));
        using (new DeferTechNotify(tech))
        {
            using (new DeferTechNotify(tech)) tech.PFire(EProp.Shape);
            tech.PFire(EProp.Shape);
            Assert.Empty(got);
        }
        Assert.Single(got, EProp.Shape);
        Assert.Contains(EProp.Validate, got);
    }

    [Fact]
    public void ShippedBrakes_CapabilitiesReadFromTheirSettings()
    {
        MCIndex.Reload();
        static List<string> Groups(BendTech tech) => [.. ((FXRotTableData)New("BSheet", tech)).Groups.Select(a => a.ToString())];
        var plain = UChannel((BendMachine)Machine.Get("2"));
        Assert.False(plain.Robotic);
        Assert.DoesNotContain("ACB", Groups(plain));
        var bm = (BendMachine)Machine.Get("3");
        var tech = UChannel(bm);
        Assert.True(tech.Robotic && tech.Cell != null && tech.CanEditClamps);
        Assert.Equal([BendAidDef.EKind.Bend, BendAidDef.EKind.Bend, BendAidDef.EKind.Follow], bm.BendAids.Select(a => a.Kind));
        Assert.Contains("ACB", Groups(tech));                               // the per-bend sheet's angle-control and guard rows
        Assert.Contains("Safety", Groups(tech));
        Assert.Equal(BendMachine.EBGSystem.Combi, bm.BGSystem);
        var sheet = (FXRotTableData)New("BSheet", tech);                   // its Y fingers together: one Y speed row,
        var speed = sheet.Groups.Single(a => a.ToString() == "Speed");     // typed within the fingers' top speed
        var vy = Assert.Single(sheet.Rows(speed), a => a.ToString() == "VY");
        sheet.GetRange(vy, 0, out _, out double max);
        Assert.Equal(bm.Settings.OpDefault.BGY1Speed, max);                 // (was unbounded)
    }

    [Fact]
    public void BendLineOffTheBlank_FingersRestAndTheSimulationPlays()
    {
        var part = MakePart(100, (50, Math.PI / 2, false));
        var off = new E2Bendline([new Point2(100, 150), new Point2(100, 250)], Math.PI / 2, 2, 2) { KFactor = 0.4 };
        part.Dwg.Entities.Add(off);
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.ForceRetool, Brake()));
        var tech = part.BendTech;
        var op = tech.Ops.Single(a => a.Lines.Contains(off));
        tech.SimOp = op;
        Assert.True(op.ErrBGMissing);
        Assert.All(op.Gauges, g => Assert.False(g.IsEngaged));
        Assert.True(tech.SimulateTo(EBPhase.BGMotion, 0.5) && tech.SimulateTo(EBPhase.Release, 1));
        var sheet = (FXRotTableData)New("BSheet", tech);
        var x2 = Enum.Parse(typeof(Part).Assembly.GetType("Flux.BSheet+E", true), "X2");
        Assert.Equal(op.Gauges[1].R + tech.BMachine.NCXCenter, (double)sheet.GetData(x2, op.SeqNo), 6);
    }

    [Fact]
    public void OpPanel_PositionTypedIsThePositionShown()
    {
        var tech = UChannel();                                              // span -100..100 about the part's middle
        var op = tech.Ops[0];
        var pos = typeof(BendOpGlob).GetProperty("OpPosition", BindingFlags.Instance | BindingFlags.NonPublic);
        var glob = new BendOpGlob(op);
        Assert.Equal(500 - 100, (double)pos.GetValue(glob), 6);           // NC X of the bend's left end on the 1000 table
        pos.SetValue(glob, 450.0);
        Assert.Equal(450, (double)pos.GetValue(glob), 6);
        Assert.Equal(50, op.MappingX, 6);
        Assert.Equal(50 - 50, op.Gauges[0].R, 6);                           // the fingers a quarter in from the span's ends
        Assert.False(op.State.HasFlag(EBStatus.Table));
    }

    [Fact]
    public void OpPanel_TheSelectionFollowsTheSimulatedStage()
    {
        var tech = UChannel();
        var glob = new BendOpGlob(tech.Ops[0]);
        BHub.Selection = tech.Ops[0];                                       // the first bend's panel shown
        CoreJobTests.Call(glob, "OnAttach");
        try
        {
            tech.Frame = new SFrame(0, 1, 0);                               // a step of its own bend: the panel stays
            // the navigator's next stage: the panel follows it (its check of Shift held is WPF)
            Assert.Throws<FileNotFoundException>(() => tech.Frame = new SFrame(1, 0, 0));
        }
        finally { CoreJobTests.Call(glob, "OnDetach"); BHub.ClearSelection(); }
    }

    [Fact]
    public void AngleControlPanel_ComesForItsSettingsNotForEveryBend()
    {
        var op = UChannel().Ops[0];                                         // a brake without angle control
        var acbGlob = typeof(Part).Assembly.GetType("Flux.ACBSettingsGlob", true);
        const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
        var all = typeof(Glob).GetField("sAllGlobTypes", Static);
        var cache = (System.Collections.IDictionary)typeof(Glob).GetField("sGlobTypes", Static).GetValue(null);
        var panelsFor = typeof(Glob).GetMethod("GetGlobTypes", Static);
        all.SetValue(null, new List<Type> { typeof(BendOpGlob), acbGlob });   // Assembly.GetTypes cannot run here
        cache.Clear();
        try
        {
            Assert.Equal([typeof(BendOpGlob)], (List<Type>)panelsFor.Invoke(null, [op]));
            Assert.Equal([acbGlob], (List<Type>)panelsFor.Invoke(null, [op.ACB]));
            Assert.Equal([acbGlob], (List<Type>)panelsFor.Invoke(null, [new ACBSelectProxy(op.Tech)]));
        }
        finally { all.SetValue(null, null); cache.Clear(); }
    }

    [Fact]
    public void FlatDxfPart_EntersBendingFoldedAndItsSimulationPlays()
    {
        static string Line(double y) => $"0\nLINE\n8\n0\n10\n0\n20\n{y}\n11\n200\n21\n{y}\n";
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "u.dxf");
        File.WriteAllText(file, "0\nSECTION\n2\nENTITIES\n0\nLWPOLYLINE\n8\n0\n90\n4\n70\n1\n10\n0\n20\n0\n10\n200\n20\n0\n10\n200\n20\n100\n10\n0\n20\n100\n"
                              + Line(30) + Line(70) + "0\nENDSEC\n0\nEOF\n");
        var part = FX.LoadPart(file);
        part.Thickness = 2;
        foreach (var ep in part.Dwg.E2Plines.Where(a => a.Pline.IsOpen).ToList())      // the lines made bend lines (the line's panel)
            part.Dwg.ToBendLine(ep, ep.Pline.Segs.First());
        Assert.Null(part.Model);
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, Brake()));
        var tech = part.BendTech;
        Assert.NotNull(part.Model);
        tech.Model.MarkFlexShared();                                        // BendAgent.Activate
        var angle = typeof(BendOpGlob).GetProperty("OpAngle", BindingFlags.Instance | BindingFlags.NonPublic);
        var deg = (double)angle.GetValue(new BendOpGlob(tech.Ops[0]));      // the op panel reads its folded bend: along X
        Assert.Equal(0, Math.Sin(deg * Math.PI / 180), 6);
        foreach (var op in tech.Ops)
        {
            Assert.True(tech.SimulateTo(op, EBPhase.Bend, 1));
            Assert.NotEqual(Matrix3.Identity, tech.PartSimXfm);
        }
        Directory.Delete(Path.GetDirectoryName(file), true);
    }

    [Fact]
    public void NotchedPart_StandsOnItsToolsAtTheEndOfItsBend()
    {
        MCIndex.Reload();
        foreach (var brake in new[] { Brake(), (BendMachine)Machine.Get("3") })        // and on the robot cell's brake
        foreach (var x in new[] { 90, 30 })
        {
            var dwg = new Drawing2();                                       // 200x100 with a 20 wide slot from the bottom edge up to y 70
            dwg.Add(new Pline([new(0, 0), new(x, 0), new(x, 70), new(x + 20, 70), new(x + 20, 0), new(200, 0), new(200, 100), new(0, 100)]).Close());
            dwg.Entities.Add(new E2Bendline([new Point2(0, 50), new Point2(200, 50)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
            var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, brake));
            var (tech, plain) = (part.BendTech, MakePart(brake, 100, (50, Math.PI / 2, false)).BendTech);
            foreach (var t in new[] { tech, plain }) Assert.True(t.SimulateTo(t.Ops[0], EBPhase.Release, 1));
            var pieces = Tree(new BendTechVM(tech)).OfType<XfmVModel>().Where(a => a.Child.Obj is E3Thick)   // the pieces as the scene draws them
                .Select(a => (Flex: a.Child.Obj is E3Flex, X: ((Entity3)a.Child.Obj).EnumMeshes().SelectMany(m => m.Pts).Select(p => Math.Round((p * a.Xfm).X, 6)).ToList())).ToList();
            var drawn = pieces.SelectMany(a => a.X).ToList();
            Assert.Equal((-100, 100), (drawn.Min(), drawn.Max()));
            Assert.All(tech.Ops[0].Setup.Mounts, m => Assert.Equal((-100, 100), (m.XSpan.Min, m.XSpan.Max)));
            var op = tech.Ops[0];                                           // its bends stand on the op's spans (the tools', fingers' and panel's)
            Assert.Equal(op.XSpans.Select(s => (Math.Round(s.Min + op.MappingX, 6), Math.Round(s.Max + op.MappingX, 6))), pieces.Where(a => a.Flex).Select(a => (a.X.Min(), a.X.Max())).Order());
            if (tech.Cell != null)                                          // held on its base where the plain plate is
                Assert.True(plain.SimStep.RobotPose(1).TipPt.DistTo(tech.SimStep.RobotPose(1).TipPt) < 1e-6);
        }
    }

    [Fact]
    public void ManualSequence_PickedBendsTakeTheirPlaces()
    {
        MCIndex.Reload();                                                   // on the robot cell's brake: the pickup is stage 0
        var tech = MakePart((BendMachine)Machine.Get("3"), 150, (30, Math.PI / 2, false), (75, Math.PI / 4, false), (120, Math.PI / 2, false)).BendTech;
        var ops = tech.Ops.ToList();
        void Pick(BendOp op)                                                // the navigator's click on a bend
        {   int at = tech.IStages.IndexOf(op);
            tech.Frame = new(at);
            tech.SelStages = [at];
        }
        tech.ManualSeqStage = "F0";                                         // SeqForward
        Pick(ops[2]);
        Assert.Equal(("F1", ops[2]), (tech.ManualSeqStage, tech.Ops[0]));
        Assert.Equal((ops[2], tech.IStages.IndexOf(ops[2])), (tech.SimStage, tech.SelStages.Single()));   // shown and selected in its new place
        tech.AutoSequence();                                                // as a pre-bend added re-sequences:
        tech.ManualSeqStage = null;                                         // setting the stage again puts the picks back
        tech.ManualSeqStage = "F1";
        Assert.Equal(ops[2], tech.Ops[0]);
        Pick(ops[1]);
        Pick(ops[0]);
        Assert.Equal([ops[2], ops[1], ops[0]], tech.Ops);
        Assert.Null(tech.ManualSeqStage);                                   // all placed: sequencing ends
        tech.ManualSeqStage = "B0";                                         // SeqBackward: the first picked goes last
        Pick(ops[2]);
        Assert.Equal(ops[2], tech.Ops[^1]);

        var hem = MakePart(100, (20, 0, true)).BendTech;
        var pre = hem.Ops[0];
        hem.ManualSeqStage = "B0";
        hem.SelStages = [0];                                                // the pre-bend last, after its hem: refused
        Assert.Equal(("B0", pre), (hem.ManualSeqStage, hem.Ops[0]));
    }

    static IEnumerable<VModel> Tree(VModel vm)
    {
        yield return vm;
        for (int n = 0; vm.GetChildVM(n) is { } kid; n++)
            foreach (var k in Tree(kid)) yield return k;
    }

    // the bending view of the U channel on the robot cell's brake (angle lasers, bending aids), as BendAgent.Refresh shows it
    static void InScene(Action<BendTech, BendTechVM, Scene> test)
    {
        MCIndex.Reload();
        var tech = UChannel((BendMachine)Machine.Get("3"));
        tech.Settings.View.ShowBendAid = EShading.RawB;                     // as the view settings show the aids
        tech.Settings.View.ShowBRobot = EShading.Off;                       // the cell's robot hidden, the brake in view
        var vm = new BendTechVM(tech);
        var scene = new Scene((VModel)typeof(PartEditAgent).GetMethod("MakeWrapperVM", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [vm]), tech.Bound);
        Lux.SetViewport(800, 600);
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        try
        {
            tech.Frame = new SFrame(tech.Ops[0], 1, 0);                     // the sheet laid in against the fingers
            test(tech, vm, scene);
        }
        finally
        {
            Lux.UIScene = null;
            BHub.ClearSelection();
        }
        Assert.Null(BHub.SelectionFilter);
    }

    [Fact]
    public void Scene_AngleLasersStandWhereTheirPanelPlacesThem()
        => InScene((tech, vm, scene) =>
        {
            var op = tech.Ops[0];
            op.ACB.Mode = EACBMode.Laser;                                   // the bend measured by the lasers
            var panel = New("ACBSettingsGlob", new ACBSelectProxy(tech));
            double X(string name) => (double)panel.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
            Assert.Equal((1500, 1600), (X("FrontX"), X("BackX")));          // NC X (the table's centre 1550): a quarter in from each end
            op.ACB.SetPosition(ELCBPhase.Measure01, ELCBWhich.ExtractFront, 1400 - 1550 - op.MappingX, LCBPos.ECoord.Intern);   // FrontX typed 1400 (SetP)
            var drawn = Tree(vm).OfType<MechanismVM>().Where(a => a.Mech.SelectionProxy is ACBSelectProxy).Select(a => (Point3.Zero * a.Mech.Xfm).X + 1550);
            Assert.Equal([1400.0, 1600.0], drawn);
        });

    [Fact]
    public void Scene_ALasersSweepStartsAtIt()
        => InScene((tech, vm, scene) =>
        {
            tech.Ops[0].ACB.Mode = EACBMode.Laser;
            GlobActors.Add((Glob)New("ACBSettingsGlob", new ACBSelectProxy(tech)));   // its panel, as Glob.Select shows it
            scene.Viewpoint = Viewpoint.Top;
            try
            {
                foreach (var laser in Tree(vm).OfType<MechanismVM>().Where(a => a.Mech.SelectionProxy is ACBSelectProxy))
                {
                    var box = laser.Mech.Bound;                                 // as drawn
                    GLMouse.MoveTo(Lux.WorldToPixel(box.Midpoint));             // hovered: its sweep drawn
                    var sweep = Lux.Frame.Prims.Single(a => a.Draw == EDraw.LineLoop && a.Layer == ELayer.Secondary);
                    Assert.True(box.Contains(sweep.Pts[0]) && Math.Abs(sweep.Pts[0].Z - box.Midpoint.Z) < 1e-6, $"{laser.Mech.SelectionProxy}: {sweep.Pts[0]}");
                }
            }
            finally { GlobActors.Reset(); }
        });

    [Fact]
    public void Scene_BackLaserStaysAfterPrepPositionUser()
        => InScene((tech, vm, scene) =>
        {
            tech.Ops[0].ACB.Mode = EACBMode.Springback;                    // the lasers only prepared
            var panel = New("ACBSettingsGlob", new ACBSelectProxy(tech));
            var wpf = Assert.Throws<TargetInvocationException>(() => panel.GetType().GetProperty("PrepWhere", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(panel, ACBSettings.EPrepStrategy.User));        // "Prep position: User"; then the panel's refresh (WPF)
            Assert.IsType<FileNotFoundException>(wpf.InnerException);
            var back = Tree(vm).OfType<MechanismVM>().Single(a => a.Mech.SelectionProxy is ACBSelectProxy { Which: ELCBWhich.Back });
            Assert.Equal(1600, (Point3.Zero * back.Mech.Xfm).X + 1550, 6);
        });

    [Fact]
    public void Scene_AClampPickedIsDraggedAlongTheBeam()
        => InScene((tech, vm, scene) =>
        {
            var setup = tech.Ops[0].Setup;                                  // six clamps 500 apart: the third's left end at -300
            Point2 At(double x) => Lux.WorldToPixel(new Point3(x, 60, vm.RamPosition + 75));
            GLMouse.ButtonDown(false, At(-250));
            GLMouse.ButtonUp(false, At(-250));
            var clamp = Assert.IsType<ClampProxy>(BHub.SelectionFilter(BHub.Selection));
            GlobActors.Add((Glob)New("ClampProxyGlob", clamp));             // its panel, as Glob.Select shows it
            try
            {
                GLMouse.ButtonDown(false, At(-250));
                foreach (var x in new[] { -200, -150, -50 }) GLMouse.MoveTo(At(x));   // the panel starts ClampDragger, anchored at -150
                Assert.Equal((2, -200f), (clamp.Id, setup.ClampPos[2]));
                Assert.Equal(-200, (Point3.Zero * ((XfmVModel)Lux.FindVMByObj(clamp)).Xfm).X, 3);
            }
            finally
            {
                scene.Viewpoint = Viewpoint.Top;                            // released edge-on to its plane: dropped unfinished (the panel's Refresh needs WPF)
                GLMouse.ButtonUp(false, At(-50));
                GlobActors.Reset();
            }
        });

    // the clamp panel of each new selection, as UI.Init joins Glob.Select to it (the licence stand-in's viewer mode stops Glob.Select)
    static void WithClampPanels(Action<Func<Glob>> test)
    {
        Glob panel = null;
        EventHandler show = (_, _) =>
        {
            GlobActors.Reset();
            GlobActors.Add(panel = (Glob)New("ClampProxyGlob", BHub.SelectionFilter(BHub.Selection)));
        };
        BHub.SelectionChanged += show;
        try { test(() => panel); }
        finally
        {
            BHub.SelectionChanged -= show;
            GlobActors.Reset();
        }
    }

    [Fact]
    public void Scene_AClampPanelReachedByNextMarksItsClamp()
        => InScene((tech, vm, scene) => WithClampPanels(panel =>
        {
            var setup = tech.Ops[0].Setup;
            BHub.Selection = setup.ClampProxies[0];                         // clamp 1's panel, its Next (then its refresh: WPF)
            var next = CoreJobTests.Panel(panel()).OfType<GNavigate>().Single(a => a.Dir == GNavigate.EDir.Next);
            Assert.IsType<FileNotFoundException>(Record.Exception(next.Action));
            var at = Lux.WorldToPixel(new Point3(setup.ClampPos[1] + 50, 60, vm.RamPosition + 75));
            GLMouse.ButtonDown(false, at);                                  // pressed on its clamp: marked, its panel kept
            try { Assert.Contains(Lux.Frame.Prims, a => a.Layer == ELayer.Axes && a.VM is GlobVModel); }
            finally { GLMouse.ButtonUp(false, at); }
        }));

    [Fact]
    public void Scene_RemoveRemoveOnAClampPanelLeavesFourClamps()
        => InScene((tech, vm, scene) => WithClampPanels(panel =>
        {
            var setup = tech.Ops[0].Setup;
            BHub.Selection = setup.ClampProxies[1];                         // Next to clamp 2 of 6
            int Press(EGTag tag)
            {
                CoreJobTests.Panel(panel()).OfType<GButton>().Single(a => a.Tag == tag).Action();
                return setup.ClampCount;
            }
            Assert.Equal([5, 4, 5], new[] { Press(EGTag.ClampRemove), Press(EGTag.ClampRemove), Press(EGTag.ClampAdd) });
        }));

    [Fact]
    public void Scene_EachMountHasItsViewUnderTheBendingScene()
        => InScene((tech, vm, scene) =>
        {
            foreach (var m in tech.Ops[0].Setup.Mounts)                     // BendMountGlob finds the mount's view and the scene over it
                Assert.Same(vm, scene.GetAncestorVM<BendTechVM>(Assert.IsType<BendMountVM>(Lux.FindVMByObj(m))));
        });

    [Fact]
    public void Scene_AnOverloadedDiesPanelOffersTheNextWiderDie()
        => InScene((tech, vm, scene) =>
        {
            var die = tech.Ops[0].UsedDie;                                  // V12 of the brake's V8, V12, V16, V24
            var load = die.MaxLoad;
            die.MaxLoad = 1e-3;                                             // overloaded by its bends
            try
            {
                var panel = New("BendMountGlob", Lux.FindVMByObj(tech.Ops[0].DieMounts.Single()));
                var wider = (BDie)panel.GetType().GetProperty("WiderOrNarrowerDie", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
                Assert.Equal("V16", wider.Name);                            // its button's die
            }
            finally { die.MaxLoad = load; }
        });

    [Fact]
    public void Scene_MachinePartsAndThePartArePickedForTheirPanels()
        => InScene((tech, vm, scene) =>
        {
            var op = tech.Ops[0];
            _ = UChannel(tech.BMachine).SimBGMinder;                        // another part bending on the same brake
            var all = Tree(vm).ToList();
            var picked = all.OfType<MechanismVM>().Select(a => BHub.SelectionFilter(a.Mech)).ToList();
            Assert.Contains(new BGSelectProxy(tech, 1), picked);
            Assert.Equal([ELCBWhich.Front, ELCBWhich.Back], picked.OfType<ACBSelectProxy>().Select(a => a.Which));
            Assert.Equal([0, 1, 2], picked.OfType<BendAidProxy>().Select(a => a.Index));
            Assert.Single(picked.OfType<BendTableProxy>());
            Assert.Single(picked.OfType<SSTableProxy>());
            var flex = all.OfType<E3FlexVM>().Select(a => (E3Flex)a.Obj).Single(f => tech.Ops[1].Flexes.Contains(f));
            Assert.Same(tech.Ops[1], BHub.SelectionFilter(flex));           // a piece of the part selects its bend (BendOpDragger)
            Assert.Contains(all, a => a is E3PlaneVM);

            var v = op.Gauges[0].Vec;                                       // a click on the first finger's upper step
            var at = Lux.WorldToPixel(new Point3(op.MappingX + v.X, v.Y + 22, op.DieHeight + v.Z + 2 * BGSurfDef.StepHeight));
            GLMouse.ButtonDown(false, at);
            GLMouse.ButtonUp(false, at);
            Assert.Equal(new BGSelectProxy(tech, 0), BHub.SelectionFilter(BHub.Selection));

            var nodes = all.OfType<MechanismVM>().SelectMany(a => a.Mech.EnumTree).ToList();
            foreach (var own in new object[] { new BGSelectProxy(tech, 1), new BendAidProxy(tech, 2) })     // key E B, the panels' finger and aid
                Assert.Contains(nodes, m => ReferenceEquals(m.SelectionProxy, BHub.SelectionFilter(own)));  // choices: their node's, so their drags start
            var finger = tech.SimBGMinder.FingerMechanisms[0];              // BGDragger's shadow: the shape less its Shift, at the finger's place
            var shadow = finger.Meshes.SelectMany(a => a.Pts).Select(p => p - finger.Geometry.Shift + (op.MappingPt + v - Point3.Zero)).ToList();
            var shown = finger.Model.Bound;
            var o = Point3.Zero * finger.WorldXfm;
            Assert.Equal((shown.XMin + o.X, shown.XMax + o.X), (shadow.Min(a => a.X), shadow.Max(a => a.X)));
        });

    [Fact]
    public void Scene_InTheCellsStagesTheBrakeStandsSetUpForTheNextBend()
        => InScene((tech, vm, scene) =>
        {
            var (first, last) = (tech.Ops[0], tech.Ops[^1]);
            tech.Frame = new SFrame(tech.IStages.OfType<BCPickup>().Single());
            Assert.Same(first, tech.SimOp);
            foreach (var m in first.Setup.Mounts)                           // its tools, the ram open as the bend begins
                Assert.IsType<BendMountVM>(Lux.FindVMByObj(m));
            Assert.Equal(tech.BMachine.OpenHeight, vm.RamPosition, 6);
            Lux.Invalidate();
            Assert.DoesNotContain(Tree(vm), a => a is E3PlaneVM);           // the robot holds the part: no pieces, no section
            Assert.DoesNotContain(Lux.Frame.Prims, a => a.VM == vm);
            tech.Frame = new SFrame(tech.IStages.OfType<BCDeposit>().Single());
            var g = last.Gauges[0];                                         // the fingers where the last bend left them
            Assert.Equal(last.MappingPt + g.Vec, Point3.Zero * tech.SimBGMinder.FingerMechanisms[0].WorldXfm);
            Assert.Equal(tech.Ops.Select(a => a.Angle), tech.PoseAt(tech.Frame).Angles);
        });

    [Fact]
    public void ToolDialogs_ChangeToolReplacesTheSelectedMountsAndCheckFindsEachToolsIssue()
    {
        var tech = UChannel();
        var p30 = BToolLibrary.Parse(["punch P30 height=150 angle=30 radius=1 width=20 maxload=100 pieces=100x2"]).Tools[0];
        tech.Inventory.Tools.Add(p30);
        var setup = tech.Ops[0].Setup;
        var punch = setup.Mounts.Single(a => a.Tool is BPunch);
        var (len, at) = (punch.Length, punch.MountPt.X);
        BHub.Selection = punch;                                             // the mount picked, then ChangeTool's choice
        BendSetup.ReplaceTools(tech, setup.Mounts.Where(a => a.IsSelected).ToList(), p30);
        BHub.ClearSelection();
        var now = setup.Mounts.Single(a => a.Tool is BPunch);
        Assert.Equal((p30, len, at), (now.Tool, now.Length, now.MountPt.X));
        Assert.All(tech.Ops, op => Assert.Same(p30, op.UsedPunch));

        var die = tech.Ops[0].UsedDie;                                      // the setup check: each tool's issue
        Assert.Equal(EBATIssue.None, tech.GetToolIssue(die));
        Assert.Equal(EBATIssue.KOverweight, tech.GetToolIssue(p30));       // 100 kN a metre: 20 kN over the 200 mm bend
        die.Stock.Clear();
        Assert.Equal(EBATIssue.KNoRes | EBATIssue.KStockTooSmall, tech.GetToolIssue(die));
        tech.Settings.InfiniteBInventory = true;
        Assert.Equal(EBATIssue.None, tech.GetToolIssue(die));
    }
}
