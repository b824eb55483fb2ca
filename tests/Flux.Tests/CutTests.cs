using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Flux.Tests;

public class CutTests
{
    /// <summary>
    /// $AppLength is set at book level and reaches every page and condition unless overridden, so
    /// leads are 3 mm. Only page 1 has conditions: Small (speed 1200) and Std (speed 3000, power
    /// 2000).
    /// </summary>
    const string Book = """
        [Book]
        $AppLength = 3
        [Field Speed Float]
        Min = 0
        [Field Power Float]
        [Page 1]
        Name = ST-2-O2
        Material = Steel
        Thickness = 2
        Gas = O2
        $OuterCCW = true
        [Condition Cut Small]
        GeomSize = 1000
        Speed = 1200
        [Condition Cut Std]
        Speed = 3000
        Power = 2000
        [Page 2]
        Name = ST-5-N2
        Material = Steel
        Thickness = 5
        Gas = N2
        [Page 3]
        Name = AL-2-N2
        Material = Aluminium
        Thickness = 2
        Gas = N2
        """;

    /// <summary>
    /// Without a machine, the book gets a fresh CutMachine.
    /// </summary>
    static LaserDBBook MakeBook(CutMachine mc = null)
    {
        var book = new LaserDBBook(mc ?? new CutMachine());
        book.Read(new StringReader(Book));
        return book;
    }

    // a 200 x 100 plate with a round hole (r 10) and a rectangular hole
    static FlatTech MakeTech(float rapid = 6000)
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 100));
        dwg.Add(Pline.MakeCircle(new Point2(40, 50), 10));
        dwg.Add(Pline.MakeRectangle(120, 30, 160, 70));
        // Rapids run at 6000 mm/min, and wire joints are spaced 250 apart along a contour.
        var mc = new CutMachine { SHDict = new() { [SH.RapidFeed] = rapid, [SH.WirejointSpacing] = 250f } };
        var tech = new FlatTech(dwg, new CutConfig(mc, "Steel", 2, MakeBook(mc).Pages[0]));
        // Full tooling, so every contour gets its cut, leads, joints and sequence before the tests
        // look.
        tech.DoTooling(true);
        return tech;
    }

    // the issue's plate: 200 x 100, Steel 2 mm, machine 1 with its laser book, two holes of 20 and a 40 x 20 slot
    static FlatTech Plate()
    {
        // The outline is 200 × 100, the holes have radius 10 at (30, 50) and (170, 50), and the
        // slot has two straight sides between y 40 and y 60.
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 100));
        dwg.Add(Pline.MakeCircle(new Point2(30, 50), 10));
        dwg.Add(Pline.MakeCircle(new Point2(170, 50), 10));
        dwg.Add(new Pline().Add(new Point2(90, 40)).Add(new Point2(110, 40), new Point2(110, 50), true)
                           .Add(new Point2(110, 60)).Add(new Point2(90, 60), new Point2(90, 50), true).Close());
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        // A marking rule of the form "^.*?, (.*)$0" takes "B-12" from this name.
        part.Info.Name = "Order 7, B-12";
        // Machine "1" is a configured machine. Its settings (such as the 5 mm lift) apply to every
        // test using Plate.
        part.DoSwitchToCutting(EDoFlags.Silent, (CutMachine)Machine.Get("1"), null);       // as PartEditor.ShowCutting
        return part.CutTech;
    }

    static object Panel(string name, params object[] args) => CoreJobTests.New(name, args);

    [Fact]
    public void SettingsEdits_ReachThePaths_TheTimeAndTheNC()
    {
        var tech = Plate();
        // The outline's pierce is 3 mm (AppLength) below the middle of its bottom edge, at (100,
        // −3).
        var outline = tech.AllSteps.OfType<PlineCut>().Single(a => !a.IsInner);
        double time = tech.TotalTime;
        Assert.Contains("G00 X100 Y-3", CutNC.Write(tech.Sequence, "P"));
        // the part's cutting settings (SheafEdit, EPreset.CutTech): AppLength 3 -> 6, then the dialog's onDone
        new FluxSettings(tech.Config).Cut.Laser.AppLength = 6;
        // Setting Modified after the settings change is what makes the steps, time and NC follow.
        tech.Modified = true;
        Assert.Equal(6, outline.LeadIn.Perimeter, 6);
        Assert.Contains("G00 X100 Y-6", CutNC.Write(tech.Sequence, "P"));
        Assert.True(tech.TotalTime > time);
        // the contour panel's joint width box: 0.3 -> 2 on the outline's 4 joints
        double len = outline.CutLength;
        // The outline has 4 joints, so widening each from 0.3 to 2 shortens the cut by 4 × 1.7 =
        // 6.8.
        BA.SetField(Panel("TraceCutGlob", outline, tech, null), "WirejointWidth", 2f);
        Assert.Equal(len - 4 * 1.7, outline.CutLength, 6);
        // the scrap panel's grid box: a finer grid, more lines
        var slot = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        // The true argument forces scrap lines even where the grid would not place any.
        var scrap = ((IStepCollection)tech).Scrap(slot.EntityPline, true);
        int lines = scrap.Paths.Count;
        BA.SetField(scrap.Settings, "ScrapGridSize", 10f);
        Assert.True(scrap.Paths.Count > lines);
    }

    [Fact]
    public void ConditionSettings_AreInheritedBetweenThePartsAndThePages()
    {
        var tech = Plate();
        var small = tech.Config.LaserPage.Conditions.Single(a => a.Name == "Small holes");
        try
        {   Panel("LaserConditionSettings", small, tech.Config.LaserPage).SetField("AppLength", 1f);    // the condition's Settings button
            var cuts = tech.AllSteps.OfType<PlineCut>().ToList();
            Assert.All(cuts.Where(a => a.Contour.IsCircle), a => Assert.Equal(1, a.LeadIn.Perimeter, 6));
            Assert.All(cuts.Where(a => !a.Contour.IsCircle), a => Assert.Equal(3, a.LeadIn.Perimeter, 6));  // the page's
            new FluxSettings(tech.Config).Cut.Laser.AppLength = 4;                                            // the part's own win
            Assert.All(cuts, a => Assert.Equal(4, a.LeadIn.Perimeter, 6));
        }
        finally { small.SHDict = null; }
    }

    [Fact]
    public void SequenceLinesCommand_DrawsTheTraversesInTheCutView()
    {
        var tech = Plate();
        int Traverses()
        {   Lux.UIScene = null;
            Lux.UIScene = new Scene(new CutTechVM(tech), tech.Bound);
            int n = Lux.Frame.Prims.Count(a => a.Layer == ELayer.Approach && a.Linetype == ELType.Dashed);
            Lux.UIScene = null;
            return n;
        }
        Assert.Equal(0, Traverses());
        tech.DisplaySettings.ShowSequenceLines = true;                              // the "Sequence lines" command (CutAgent)
        // Four traverses: from the home point to the pierces of the two holes, the slot and the
        // outline.
        Assert.Equal(4, Traverses());                                              // from the home point to each pierce
    }

    [Fact]
    public void SliceLineDrawnOnASheet_StopsShortOfTheParts()
    {
        var tech = Plate();
        var lay = new Layout(tech.Config) { SheetSize = new Size2(1000, 500) };
        lay.Children.Add(new FlatArranger.Placement(tech, new Point2(100, 100), 0, false));
        new SkeletonSettings(lay.Config).SliceJointGapPart = 2;
        // The plate placed at (100, 100) spans y 100–200 on the sheet. With a gap of 2, the
        // vertical cut at x 200 runs 0–98 and then 202–500.
        var first = lay.AddSliceLine(new Point2(200, 0), Math.PI / 2, -1);          // CutTechGlob's sheet cut, across the plate
        var cuts = lay.Steps.OfType<SliceCut>().ToList();
        Assert.Equal(2, cuts.Count);
        Assert.Same(first, cuts[0]);
        Assert.True(cuts[0].A.EQ(new Point2(200, 0)) && cuts[0].B.EQ(new Point2(200, 98)));
        Assert.True(cuts[1].A.EQ(new Point2(200, 202)) && cuts[1].B.EQ(new Point2(200, 500)));
        Assert.False(first.Owner.IsFinalCut);
        Assert.Same(first.Owner, cuts[1].Owner);
        // the slice line's panel (Up from a segment): flipped, the cuts in the steps run the other way; deleted, they go
        var line = Panel("SliceLineGlob", first.Owner);
        first.Owner.FlipDirection();                                                // its Flip button
        // After the flip, the first cut starts at 202 and every piece is reversed.
        Assert.True(lay.Steps.OfType<SliceCut>().First().A.EQ(new Point2(200, 202)) && lay.Steps.OfType<SliceCut>().All(a => a.Reversed));
        // The member name is used as it stands.
        CoreJobTests.Call(line, "Supress");
        Assert.Empty(lay.Steps.OfType<SliceCut>());
    }

    [Fact]
    public void SliceLine_PressedOnIsDraggedByItsPanel_AClickOffLeavesIt()
    {
        var lay = new Layout(Plate().Config) { SheetSize = new Size2(500, 300) };
        var line = lay.AddSliceLine(new Point2(0, 50), 0, -1).Owner;               // across the sheet at y 50
        var scene = new Scene(new LayoutShellVM(lay), new Bound2(0, 0, 500, 300));
        // Viewport and scene both use 800 × 600, so WorldToPixel and the mouse agree on positions.
        Lux.SetViewport(800, 600);
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        GlobActors.Add((Glob)Panel("SliceLineGlob", line));                        // its panel, as Glob.Select shows it
        Point2 At(double y) => Lux.WorldToPixel(new Point2(250, y));
        try
        {
            // y 150 is 100 away from the line, so the press and release leave it at y 50.
            GLMouse.ButtonDown(false, At(150));
            GLMouse.ButtonUp(false, At(150));                                       // a click off the line
            Assert.Equal(50, line.Pt.Y);
            GLMouse.ButtonDown(false, At(50));                                      // pressed on it: its SliceLineDragger
            // The drag is the handler registered last. Taking it out lets the test move the point
            // itself through mPt and Action(Move).
            var handlers = (List<(Action<EMouse> Handler, EMouse Mask)>)typeof(GLMouse).GetField("sHandlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var drag = Assert.IsAssignableFrom<DragOperation2D>(handlers[^1].Handler.Target);
            GLMouse.Unregister(handlers[^1].Handler);                               // its moves reach the keyboard (WPF): moved as they move it
            typeof(DragOperation2D).GetField("mPt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(drag, new Point2(250, 80));
            CoreJobTests.Call(drag, "Action", Enum.Parse(typeof(DragOperation).GetNestedType("EAct", BindingFlags.NonPublic), "Move"));
            Assert.Equal(80, line.Pt.Y, 6);
        }
        finally
        {
            // The button is released and the static actors and scene are reset even when an
            // assertion fails.
            GLMouse.ButtonUp(false, At(80));
            GlobActors.Reset();
            Lux.UIScene = null;
        }
    }

    [Fact]
    public void RulesOfTheSettings_StopAfterOutlines_TravelLowAfterSmallHoles_MarkThePartsName()
    {
        var tech = Plate();
        var cut = new FluxSettings(tech.Config).Cut;                                // the tables of SheafEdit (EPreset.CutTech)
        // The holes (20 across) fit within 25 × 25 and travel low. The slot does not fit, so it
        // keeps the lift. Any outline fits 9999 × 9999 and stops the machine.
        cut.Sequence.FinishRules = [
            new() { ContFlags = FinishRule.EContourFlags.Inner, Size = new Size2(25, 25), Action = EAfterCut.LowZTravel },
            new() { ContFlags = FinishRule.EContourFlags.Outer, Size = new Size2(9999, 9999), Action = EAfterCut.MachineStop }];
        cut.MarkingRules = [new TextMarkRule { TextExp = "^.*?, (.*)$0", VAlignment = EVerticalAlignment.Bottom }];
        // Without Modified, the new rules would not reach the sequence.
        tech.Modified = true;
        var atoms = tech.Sequence.Atoms;
        Assert.Equal(atoms.Select(a => ((TraceCut)a.Step).Contour.IsCircle), atoms.Select(a => a.LowZTravelAfter));   // the holes, not the slot
        Assert.True(atoms[^1].MachineStop);
        Assert.Single(CutNC.Write(tech.Sequence, "P").Split('\n'), a => a.Trim() == "M00");
        // auto-tooling marks "B-12" near the bottom of the plate, before the cuts
        tech.DoTooling(false);
        var mark = Assert.Single(tech.AllSteps.OfType<LaserText>());
        Assert.Equal("B-12", mark.Text);
        var b = mark.Bound;
        // The mark lies within the plate (x 0–200) and near its bottom (y 4.9–20).
        Assert.True(b.YMin > 4.9 && b.YMax < 20 && b.XMin > 0 && b.XMax < 200);
        Assert.Same(mark, tech.Sequence[0].Step);
        // Tooling again replaces the mark rather than adding a second one.
        tech.DoTooling(false);
        Assert.Single(tech.AllSteps.OfType<LaserText>());
    }

    [Fact]
    public void NCProgram_RapidsThroughWaypoints_LiftsToTheTraverseHeight()
    {
        var tech = Plate();
        // Line numbers are stripped, so lines compare by content whatever their N prefix.
        List<string> Nc() => CutNC.Write(tech.Sequence, "P").Split('\n').Select(a => Regex.Replace(a.Trim(), @"^N\d+ ", "")).ToList();
        var table = new IStepCollection.CutSeqManager(tech);
        double time = tech.TotalTime;
        table[0].Waypoints = [new Point2f(60, 80)];                                 // the table's waypoint widget
        var nc = Nc();
        int via = nc.IndexOf("G00 X60 Y80");
        // The slot's bottom is at y 40, and its pierce lies 3 inside, at (100, 43).
        Assert.Equal("G00 X100 Y43", nc[via + 1]);                                   // then to the slot's pierce
        Assert.True(tech.TotalTime > time);
        // machine 1 lifts the head 5 mm for each traverse; not after an atom travelling low, higher where an atom asks
        Assert.Equal(4, nc.Count(a => a == "G00 Z5"));
        // Marking atom 1 as travelling low removes the lift after it, and atom 2 asks for 20. That
        // leaves 5, 5, 20 in NC order.
        table[1].LowZTravelAfter = true;
        table[2].SafeTraverseHeight = 20;
        nc = Nc();
        Assert.Equal(["G00 Z5", "G00 Z5", "G00 Z20"], nc.Where(a => a.StartsWith("G00 Z")));
    }

    [Fact]
    public void NCProgram_AppliesTheBeamOffset_Pierce_LeadOut_AndCornerOverrides()
    {
        var tech = Plate();
        var cuts = tech.AllSteps.OfType<PlineCut>().ToList();
        var outline = cuts.Single(a => !a.IsInner);
        var slot = cuts.Single(a => a.IsInner && !a.Contour.IsCircle);
        List<string> Nc() => CutNC.Write(tech.Sequence, "P").Split('\n').Select(a => Regex.Replace(a.Trim(), @"^N\d+ ", "")).ToList();
        var nc = Nc();
        // 8 offset pieces: the outline's 4 joints make 5 pieces, plus one each for the two holes
        // and the slot.
        Assert.Equal(8, nc.Count(a => a.StartsWith("G42 G01")));                      // every piece offset to the scrap side
        Assert.Equal(8, nc.Count(a => a == "G40"));
        // the contour panel: the slot's beam offset to the left, pulse piercing; the outline's lead-out of 2 mm
        var panel = Panel("TraceCutGlob", slot, tech, null);
        panel.SetField("BeamOffset", PlineCut.EBeamOffset.Left);
        // The panel stores an index into the machine's pierce list, not the enum value.
        panel.SetField("PierceType", Array.IndexOf(tech.Config.Machine.Cut.Pierces, EPierce.Pulse));
        outline.Settings.EscapeOn = true;
        outline.Settings.EscLength = 2;
        // a dwell of 0.5 s set on the outline's corner at (200, 100) (CornerInstanceGlob)
        var ci = new CornerInstance(outline, 2, tech, null);
        outline.AddCornerData(new CornerTreatmentOverride(ci.CD, outline.Settings) { Treatment = ECornerTreatment.DutyCycle });
        Panel("CornerInstanceGlob", ci).SetField("CornerDwell", 0.5f);
        nc = Nc();
        // With a left offset, the slot's first move is G41 rather than G42.
        int slotCut = nc.IndexOf("G41 G01 X100 Y40 F4000");
        Assert.Equal("M03 ( PIERCE Pulse )", nc[slotCut - 1]);
        Assert.Equal("G04 P0.5", nc[nc.IndexOf("G01 X200 Y100") + 1]);
        int last = nc.IndexOf("G40 G01 X100 Y-2");                                  // out of the part, ending the offset
        // The lead-out runs 2 mm out of the part, to y −2, and cancels the offset with G40 before
        // M05 and M30.
        Assert.Equal(["G42 G01 X100 Y0 F4000", "G40 G01 X100 Y-2", "M05", "M30"], nc.Skip(last - 1).Take(4));
        panel.SetField("BeamOffset", PlineCut.EBeamOffset.None);
        Assert.Equal("G01 X100 Y40 F4000", Nc()[slotCut]);
    }

    [Fact]
    public void StitchCutDist_StitchesTheHolesTooNarrowToPierceIn_PickedWithTheirPanel()
    {
        var tech = Plate();
        var page = tech.Config.LaserPage;
        var saved = page.SHDict;
        // The page's dictionary is replaced by a copy so that the panel's edits never reach the
        // saved one, which finally puts back.
        try
        {   page.SHDict = saved == null ? null : new(saved);
            Panel("LaserDBPageSettings", page).SetField("StitchCutDist", 10.5f);          // the laser page's setting
            tech.DoTooling(true);
            var stitches = tech.AllSteps.OfType<StitchCut>().ToList();
            // The holes have radius 10, and the slot is 10 from its middle to its sides. Both are
            // below 10.5, so all three are stitched; at 9.5 none is.
            Assert.Equal(3, stitches.Count);                                            // the holes and the slot (10 from their middle)
            var slot = stitches.Single(a => !a.Contour.IsCircle);
            Assert.Equal(4, slot.ContourCount);
            Assert.Equal(1 + 1 + 4 + 5, Regex.Matches(CutNC.Write(tech.Sequence, "P"), "M03").Count);   // a pierce a stitch
            // Make chooses the panel type from the step, so a stitched contour gets StitchCutGlob.
            var make = typeof(Part).Assembly.GetType("Flux.CutStepInstanceGlob").GetMethod("Make");
            Assert.Equal("StitchCutGlob", make.Invoke(null, [new CutStepInstance(slot, tech, null)]).GetType().Name);
            Panel("LaserDBPageSettings", page).SetField("StitchCutDist", 9.5f);
            tech.DoTooling(true);
            Assert.Empty(tech.AllSteps.OfType<StitchCut>());
        }
        finally { page.SHDict = saved; }
    }

    [Fact]
    public void CutEdits_AreSavedWithThePart_AndUndoneWithIt()
    {
        var tech = Plate();
        var part = tech.Dwg.Owner;
        var cuts = tech.AllSteps.OfType<PlineCut>().ToList();
        var slot = cuts.Single(a => a.IsInner && !a.Contour.IsCircle);
        IStepCollection col = tech;
        // Each edit below must survive the save and load, which is checked by comparing the NC of
        // both.
        col.MoveApproach(slot, 1.25);                                               // the pierce point dragged
        cuts[1].CCId = tech.Config.LaserPage.GetCCs(ECut.CONTOUR).Single(a => a.Name == "Standard").Id;    // a hole cut as "Standard"
        col.Scrap(slot.EntityPline, true);
        col.IncreaseWirejoints(cuts[0].EntityPline, false);
        var outline = cuts.Single(a => !a.IsInner);
        (outline.Settings.EscapeOn, outline.Settings.EscLength) = (true, 2);      // the outline's own lead-out
        cuts[0].AddCornerData(new CornerTreatmentOverride(new CornerInstance(cuts[0], 2, tech, null).CD, cuts[0].Settings)
            { Treatment = ECornerTreatment.DutyCycle, DwellTime = 0.5f });
        new FluxSettings(tech.Config).Cut.Sequence.FinishRules = [new() { Size = new Size2(50, 50), Action = EAfterCut.MachineStop }];
        // Clearing RetainNativeSeq must also survive the file.
        tech.RetainNativeSeq = false;
        new FluxSettings(tech.Config).Cut.MarkingRules = [new TextMarkRule { TextExp = "^.*?, (.*)$0" }];
        tech.DoTooling(false);                                                      // marks "B-12"
        var table = new IStepCollection.CutSeqManager(tech);                        // the sequence table: the far hole first,
        table.Atoms.Single(a => a.Start.X > 150).IsSelected = true;                 // a low travel after it, a waypoint after that
        table.MoveSelectionTo(1, false);
        table[1].LowZTravelAfter = true;
        table[2].Waypoints = [new Point2f(60, 80)];
        // The temporary file is deleted even when the save or the load fails.
        var file = Path.Combine(Path.GetTempPath(), "flux-cut-test.fx");
        try
        {   Assert.True(part.SaveFX(file));
            var again = Part.LoadFX(file, Part.EFXLoadFlags.All).CutTech;
            Assert.Equal(CutNC.Write(tech.Sequence, "P"), CutNC.Write(again.Sequence, "P"));
            Assert.True(again.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle).IsAppLieFixed);
            Assert.False(again.RetainNativeSeq);
            Assert.Equal(2, again.AllSteps.OfType<PlineCut>().Single(a => !a.IsInner).Settings.EscLength);
        }
        finally { File.Delete(file); }
        // the part editor's undo: a cut edit taken back, then a drawing edit with the cutting that followed it
        var editor = (PartEditor)RuntimeHelpers.GetUninitializedObject(typeof(PartEditor));
        // The editor's Part, skin and empty Done and Undone lists are set by field, since no
        // constructor runs.
        foreach (var (f, v) in new (string, object)[] { ("<Part>k__BackingField", part), ("mSkin", EPartView.Cutting),
                                                        ("<Done>k__BackingField", new List<IUndoSnapshot>()), ("<Undone>k__BackingField", new List<IUndoSnapshot>()) })
            typeof(PartEditor).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(editor, v);
        // Undo.Site is static. Disposing it in finally detaches the editor for later tests.
        Undo.Site = editor;
        try
        {   slot.FixedApproachLie = 2.5f;
            Undo.Mark("pierce");
            tech.Dwg.Add(Pline.MakeCircle(new Point2(100, 80), 5));
            tech.DoTooling(false);
            Undo.Mark("hole");
            // The first Revert takes back the added hole: 4 cuts again, and the table's order and
            // low travel are kept. The second Revert takes back the pierce edit, leaving the
            // dragged lie 1.25.
            Undo.Revert();
            Assert.Same(part.Dwg, part.CutTech.Dwg);
            Assert.Equal(4, part.CutTech.AllSteps.OfType<PlineCut>().Count());
            Assert.True(part.CutTech.Sequence[1].Start.X > 150 && part.CutTech.Sequence[1].LowZTravelAfter);   // the table's order too
            Undo.Revert();
            Assert.Equal(1.25f, part.CutTech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle).StartLie);
        }
        finally { Undo.Dispose(editor); }
    }

    [Fact]
    public void SequenceTable_IsThePartsSequence_OnThePlateAndOnASheet()
    {
        var tech = Plate();
        var table = new IStepCollection.CutSeqManager(tech);                        // as CutNavigator opens the table
        // 2 holes, the slot and the outline.
        Assert.Equal(4, table.Count);
        // moving the first hole after the slot in the table reorders the part's sequence and its NC
        var hole = table[0];
        hole.IsSelected = true;
        // Moving index 0 in front of index 2 leaves it at index 1, once it has left its own place.
        table.MoveSelectionTo(2, false);
        Assert.True(table.Modified);
        Assert.Same(hole, tech.Sequence[1]);
        var nc = CutNC.Write(tech.Sequence, "P");
        // The hole at (30, 50) starts at (40, 50) and pierces 3 inside, at (37, 50).
        Assert.True(nc.IndexOf("X100 Y43") < nc.IndexOf("X37 Y50"));                 // the slot's pierce before the hole's
        // on a sheet: the placed plate's 4 atoms after the sheet's own slice cut
        var lay = new Layout(tech.Config) { SheetSize = new Size2(1000, 500) };
        lay.Children.Add(new FlatArranger.Placement(tech, new Point2(100, 100), 0, false));
        lay.AddSliceLine(new Point2(600, 0), Math.PI / 2, -1);
        // The plate's 4 atoms plus the sheet's slice cut.
        Assert.Equal(5, new IStepCollection.CutSeqManager(lay).Count);
    }

    [Fact]
    public void DeletedScrap_IsGoneFromTheStepsAndTheNC()
    {
        var tech = Plate();
        var slot = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        var scrap = ((IStepCollection)tech).Scrap(slot.EntityPline, true);          // the contour panel's Scrap button
        // The scrap is a step of its own in the sequence, so deleting it brings the count back to
        // 4.
        Assert.Equal(5, tech.Sequence.Count);
        CoreJobTests.Call(Panel("ScrapCutGlob", scrap, tech, null), "Delete");
        Assert.Null(slot.Scrap);
        Assert.DoesNotContain(scrap, tech.AllSteps);
        Assert.Equal(4, tech.Sequence.Count);
        Assert.DoesNotContain("ScrapCut", CutNC.Write(tech.Sequence, "P"));
    }

    [Fact]
    public void SmallJoins_PickedStep_SequenceEvent_RetainedSequence_OpenLine()
    {
        var tech = Plate();
        // a picked step (its instance selected) shows its corners to pick
        var slot = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        var vm = new CutTechVM(tech);
        // Before the step is selected, no corner can be picked.
        Assert.Null(vm.PickCorner(new Point2(110, 40)));
        new CutStepInstance(slot, tech, null).IsSelected = true;
        Assert.True(slot.IsSelected);
        // Node 1 of the slot is (110, 40).
        Assert.Equal(1, vm.PickCorner(new Point2(110, 40)).Node);
        // the navigator hears of sequence changes
        var heard = new List<EProp>();
        // The handler records every property change, and SequenceDirty must report Sequence.
        tech.PWatch((_, p) => heard.Add(p));
        tech.SequenceDirty();
        Assert.Contains(EProp.Sequence, heard);
        // an open line is cut with the standard condition, not that of small holes
        tech.Dwg.Add(Pline.MakeLine(new Point2(10, 10), new Point2(60, 10)));
        tech.DoTooling(false);
        // Only the open line has a non-closed contour. It gets Standard even though it is small.
        Assert.Equal("Standard", tech.AllSteps.OfType<PlineCut>().Single(a => !a.Contour.IsClosed).CC.Name);
        // on a sheet the part's own order holds unless it does not retain it: then the nearest hole to the head first
        var hole = tech.Sequence.Atoms.Single(a => a.Start.X > 150);
        // Moving the far hole first makes the part's own order differ from the nearest-first
        // order.
        hole.IsSelected = true;
        tech.Sequence.MoveSelectionTo(0, false);
        var lay = new Layout(tech.Config) { SheetSize = new Size2(1000, 500) };
        lay.Children.Add(new FlatArranger.Placement(tech, new Point2(0, 0), 0, false));
        Assert.Same(hole.Step, lay.Sequence[0].Step);
        tech.RetainNativeSeq = false;
        lay.SequenceDirty();
        // Once the part does not retain its own order, the sheet orders its atoms again and the
        // far hole is no longer first.
        Assert.NotSame(hole.Step, lay.Sequence[0].Step);
    }

    [Fact]
    public void AutoTooling_CutsHolesInsideOutWithLeadsOnTheScrapSide()
    {
        var tech = MakeTech();
        var cuts = tech.AllSteps.OfType<PlineCut>().ToList();
        Assert.Equal(3, cuts.Count);
        var outer = Assert.Single(cuts, a => !a.IsInner);
        foreach (var c in cuts)
        {   var lead = c.LeadIn;
            Assert.Equal(3, lead.Perimeter, 6);                                     // AppLength from the book
            // The pierce lies inside the contour for holes and outside it for the outline, so it
            // is always on the scrap side.
            var inside = c.Contour.Contains(lead.P1) == EContainment.Yes;
            Assert.Equal(c.IsInner, inside);                                        // pierce in the hole, outside the part
            Assert.True(lead.P2.EQ(c.TracesReal[0].Segs[1].A, 1e-9));
        }
        // the pierce-point rule: middle of the longest straight segment; none on a circle
        Assert.True(outer.ApproachBase.EQ(new Point2(100, 0)) || outer.ApproachBase.EQ(new Point2(100, 100)));
        // On a circle there is no straight segment, so the start lie is 0.
        Assert.Equal(0, cuts.Single(a => a.Contour.IsCircle).StartLie);
        // the page runs the outer contour CCW, holes CW (InnerCCW unset)
        Assert.Equal(EWinding.CCW, outer.Trace.Winding);
        Assert.All(cuts.Where(a => a.IsInner), a => Assert.Equal(EWinding.CW, a.Trace.Winding));
        // wire joints: 600 mm outline / 250 spacing = 2 gaps of 0.3 mm
        Assert.Equal(2, outer.Wirejoints.Count);
        Assert.Equal(3, outer.TracesReal.Count);
        // Perimeter 600 plus the 3 mm lead, less 2 joints of 0.3: 603 − 0.6.
        Assert.Equal(603 - 0.6, outer.CutLength, 6);
        // the small hole gets the condition for its size
        Assert.Equal("Small", cuts.Single(a => a.Contour.IsCircle).CC.Name);
        Assert.Equal("Std", outer.CC.Name);
    }

    [Fact]
    public void Sequence_HolesBeforeOutline_NearestFirst_WithTraverseTime()
    {
        var tech = MakeTech(rapid: 6000);
        var atoms = tech.Sequence.Atoms;
        Assert.Equal(3, atoms.Count);
        Assert.True(((TraceCut)atoms[0].Step).Contour.IsCircle);                   // nearest the origin
        Assert.True(atoms[1].IsInner);
        Assert.False(atoms[2].IsInner);
        Assert.True(atoms[2].IsFinal);
        // The head also traverses over each of the two 0.3 joints.
        double traverse = atoms.Sum(a => a.TraverseLength) + 2 * 0.3;                  // plus the moves over the joints
        Assert.Equal(traverse, tech.Sequence.TraverseLength, 6);
        // Length in mm over 6000 mm/min, times 60, gives seconds.
        Assert.Equal(traverse / 6000 * 60, tech.Sequence.TraverseTime, 6);
        // moving the outline first: the traverses follow, Reset restores the rule
        var outline = atoms[2];
        outline.IsSelected = true;
        var r = tech.Sequence.MoveSelectionTo(0, false);
        // The move touches indexes 0 up to, but not including, 3.
        Assert.Equal((0, 3), (r.From, r.ToExcluding));
        Assert.Same(outline, tech.Sequence[0]);
        Assert.Equal(outline.End, tech.Sequence[1].TraverseFrom);
        // Reset returns true when it changes the order, and puts the outline last again.
        Assert.True(tech.Sequence.Reset());
        Assert.Same(outline, tech.Sequence[2]);
        // a hole added later is still cut before the outline, and the sequence follows
        tech.Dwg.Add(Pline.MakeCircle(new Point2(190, 90), 3));
        tech.DoTooling(false);
        Assert.Equal(4, tech.AllSteps.Count());
        Assert.False(tech.Sequence.Atoms[3].IsInner);
    }

    [Fact]
    public void LaserBook_FindsPagesByMaterialAndThickness_AndSavesWhatItReads()
    {
        var book = MakeBook();
        var steel = new Material("Steel", 0.4, "St37");
        // Steel at 4 mm takes the 5 mm page, and at 2.5 mm the 2 mm page.
        Assert.Equal("ST-5-N2", book.FindPage(steel, 4).PageName);
        Assert.Equal("ST-2-O2", book.FindPage(steel, 2.5).PageName);
        Assert.Equal("AL-2-N2", book.FindPage(new Material("Aluminium", 0.4), 3).PageName);
        // no page of the material: the nearest thickness of all
        Assert.Equal(2, book.FindPage(new Material("Copper", 0.4), 1).Thickness);
        // settings inherit book -> page -> condition
        var std = book.Pages[0].Conditions[1];
        // Std sets no AppLength, so the book's 3 reaches it through the page.
        Assert.Equal(3f, new LaserCAMSettings(std).AppLength);
        Assert.True(new Sheaf(std).GetB(SH.OuterCCW));
        var w = new StringWriter();
        book.Write(w);
        var again = new LaserDBBook(new CutMachine());
        again.Read(new StringReader(w.ToString()));
        var w2 = new StringWriter();
        again.Write(w2);
        // Writing, reading and writing again gives the same text, so nothing read is lost on
        // saving.
        Assert.Equal(w.ToString(), w2.ToString());
        Assert.Equal(2000, again.Pages[0].Conditions[1].GetF("Power"));
    }

    [Fact]
    public void NCProgram_RapidsToEachPierce_ThenCutsAtTheConditionSpeed()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 20, 10));
        var mc = new CutMachine { SHDict = [] };
        var tech = new FlatTech(dwg, new CutConfig(mc, "Steel", 2, MakeBook(mc).Pages[0]));
        tech.DoTooling(true);
        var nc = CutNC.Write(tech.Sequence, "P1").Split('\n').Select(a => a.Trim()).ToList();
        // pierce 3 mm below the bottom edge's middle, lead up to it with the beam offset to the scrap side, then CCW round
        Assert.Contains("N1 G00 X10 Y-3", nc);
        // The pierce is at (10, −3), below the middle of the 20 × 10 rectangle's bottom edge, and
        // cuts at the Small condition's speed of 1200.
        Assert.Contains("N2 G42 G01 X10 Y0 F1200", nc);                              // the condition for small contours
        Assert.Contains("N3 G01 X20 Y0", nc);
        Assert.Equal(["M03 ( PIERCE POINT )", "M05", "M30"], nc.Where(a => a.StartsWith('M')).ToList());
        // Starting in the middle of the bottom edge splits it, so the outline takes 5 moves.
        Assert.Equal(7, nc.Count(a => a.StartsWith('N')));                          // rapid, lead, 5 pieces of the outline
    }
    [Fact]
    public void StepEdits_PierceDrag_Joints_Scrap()
    {
        var tech = MakeTech();
        IStepCollection col = tech;
        var rect = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        var ep = rect.EntityPline;
        // dragging the pierce point fixes the start; dropping the fix goes back to the rule
        col.MoveApproach(rect, 1.25);
        // A dragged pierce point fixes the start at lie 1.25 and marks the sequence as not ready.
        Assert.True(rect.ApproachBase.EQ(rect.Contour.GetPointAt(1.25)));
        Assert.True(col.IsMarkedAsCovered(ep));
        Assert.False(tech.IsSequenceReady);
        // a condition change at lie 2.5 holds from there on round to the start (the hole runs against the drawn rectangle)
        rect.AddCCChange(new PlineCut.CCChange(2.5, 0));
        // After the change at 2.5, lie 3 has the new condition 0, and lie 2 has it too because the
        // hole runs against the drawn direction. Lie 3 keeps the contour's own.
        Assert.Equal(0, rect.GetCCAt(2));
        Assert.Equal(rect.CC.Id, rect.GetCCAt(3));
        // A NaN lie drops the fixed start, and the default start rule applies again.
        rect.FixedApproachLie = float.NaN;
        Assert.Equal(TraceCut.DefaultStartLie(rect.Contour), rect.StartLie);
        // joints: one more, one less, an end joint shortens the cut by the joint width
        double len = rect.CutLength;
        col.IncreaseWirejoints(ep, false);
        col.IncreaseWirejoints(ep, false);
        Assert.Equal(3, rect.TracesReal.Count);
        // Two joints of 0.3 split the cut into 3 traces, 0.6 shorter.
        Assert.Equal(len - 0.6, rect.CutLength, 6);
        col.IncreaseWirejoints(ep, true);
        Assert.Single(rect.Wirejoints);
        col.RemoveWirejoints(ep);
        // The end joint alone shortens the cut by one joint width, 0.3.
        rect.EndJoint = true;
        Assert.Equal(len - 0.3, rect.CutLength, 6);
        // scrap: none under the grid unless forced; lines stay clear of the contour
        Assert.Null(col.Scrap(ep, false));
        // Scrap lines fall inside the contour, and the scrap is cut before its contour.
        var scrap = col.Scrap(ep, true);
        Assert.Contains(scrap, tech.AllSteps);
        Assert.All(scrap.Toolpaths, p => Assert.Equal(EContainment.Yes, rect.Contour.Contains(p.GetPointAt(0.5))));
        Assert.True(tech.Sequence.Atoms.IndexOf(tech.Sequence.Atoms.Single(a => a.Step == scrap))
                  < tech.Sequence.Atoms.IndexOf(tech.Sequence.Atoms.Single(a => a.Step == rect)));
        col.Unscrap(ep);
        Assert.DoesNotContain(scrap, tech.AllSteps);
    }

    [Fact]
    public void SequenceMoves_KeepHolesFirst_PlacedAtoms_TimeEstimate()
    {
        var tech = MakeTech();
        var seq = tech.Sequence;
        seq[2].IsSelected = true;                                                   // the outline may not go before the holes
        Assert.Empty(seq.CanMoveSelection(0, 0));
        // Both the slot's position and index 3 are refused: the outline has no allowed target.
        Assert.Empty(seq.CanMoveSelection(0, 3));                                   // nor stay where it is
        seq[2].IsSelected = false;
        seq[0].IsSelected = true;                                                   // a hole may go after the other hole
        Assert.Equal([IStepCollection.CutSeqManager.EFrameAction.Move], seq.CanMoveSelection(0, 2));
        seq[0].NFrame = 1;
        // A hole in another frame cannot simply move; the move must open a new frame.
        Assert.Equal([IStepCollection.CutSeqManager.EFrameAction.CreateNewFrame], seq.CanMoveSelection(0, 2));
        // a step placed on a sheet: the atom gives the part's step, cut where the placement puts it
        var pcmt = new FlatArranger.Placement(tech, new Point2(1000, 500), 0, false);
        var atom = new CutAtom(new PlacedStep(seq[2].Step, pcmt));
        Assert.Same(seq[2].Step, atom.Step);
        Assert.Same(pcmt, atom.Entity.Pcmt);
        // The placement shifts by (1000, 500) with no rotation, and InvXfm maps the end back onto
        // the part.
        Assert.True(atom.Start.EQ(seq[2].Start + new Vector2(1000, 500), 1e-9));
        Assert.True((atom.End * atom.InvXfm).EQ(seq[2].End, 1e-9));
        // on slats 30 apart the outline is held by joints, the round slug (20) falls, the square one (40) sticks up
        tech.Config.Machine.SHDict[SH.ScrapGridSize] = 30f;
        // The outline is held by joints. The 20 round slug slides out between slats 30 apart, and
        // the 40 square one tilts and cannot drop.
        Assert.Equal(CutEntity.EFreedomStates.None, seq.Atoms.Single(a => !a.IsInner).Entity.FreedomState);
        var slugs = seq.Atoms.Where(a => a.IsInner).Select(a => a.Entity).ToList();
        Assert.All(slugs, a => Assert.True(a.IsCutFree));
        Assert.Equal(CutEntity.EFreedomStates.SlidingOutOnSlats, slugs.Single(a => ((TraceCut)a.Step).Contour.IsCircle).FreedomState);
        Assert.Equal(CutEntity.EFreedomStates.TiltingPartCannotDrop, slugs.Single(a => !((TraceCut)a.Step).Contour.IsCircle).FreedomState);
        // the estimate splits the total (ms) into traverses, pierces and cutting
        var est = tech.EstimateTimes();
        // The estimate is in ms, the sequence total in s, and the three parts add up to the total.
        Assert.Equal(seq.TotalTime * 1000, est[EST.AllElements], 6);
        Assert.Equal(est[EST.AllElements], est[EST.Traverse] + est[EST.Piercing] + est[EST.Cutting], 6);
        Assert.Equal(seq.Atoms.Sum(a => a.Step.PierceCount) * tech.Config.Settings.PierceTime * 1000, est[EST.Piercing], 6);
    }

    [Fact]
    public void MarkingAndFinishRules_Match()
    {
        // An empty expression returns the whole note. A non-matching or disabled rule returns
        // null.
        Assert.Equal("B-12", new TextMarkRule { TextExp = "^.*?, (.*)$0" }.Match("Order 7, B-12"));
        Assert.Equal("Order 7, B-12", new TextMarkRule().Match("Order 7, B-12"));       // empty: the whole note
        Assert.Null(new TextMarkRule { TextExp = "^X" }.Match("Order 7"));
        Assert.Null(new TextMarkRule { Disabled = true }.Match("Order 7"));
        var hole = Pline.MakeCircle(new Point2(0, 0), 10);
        var outline = Pline.MakeRectangle(0, 0, 80, 30);
        outline.IsOuter = true;
        FinishRule[] rules = [
            new() { ContFlags = FinishRule.EContourFlags.Inner, Size = new Size2(25, 25), Action = EAfterCut.LowZTravel },
            new() { Size = new Size2(30, 100), Action = EAfterCut.MachineStop },        // either way round
        ];
        // The outline is 80 × 30. It fits 30 × 100 turned round, so size may match either way
        // round.
        Assert.Equal(EAfterCut.LowZTravel, FinishRule.ActionFor(rules, hole));
        Assert.Equal(EAfterCut.MachineStop, FinishRule.ActionFor(rules, outline));
        rules[1].Disabled = true;
        Assert.Equal(EAfterCut.None, FinishRule.ActionFor(rules, outline));
    }

    [Fact]
    public void PrepareForCAM_JoinsLooseLinesIntoContours()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeLine(new Point2(0, 0), new Point2(50, 0)));
        dwg.Add(Pline.MakeLine(new Point2(50, 50), new Point2(50, 0)));                // turned the other way
        dwg.Add(Pline.MakeLine(new Point2(50, 50), new Point2(0, 50)));
        dwg.Add(Pline.MakeLine(new Point2(0, 50.02), new Point2(0, 0.03)));            // small gaps at both ends
        dwg.Add(Pline.MakeLine(new Point2(100, 0), new Point2(120, 0)));               // stays apart
        // Without bridging, only the exact ends join (two joins), leaving 3 polylines. The 0.02
        // and 0.03 gaps stay open.
        Assert.Equal(2, dwg.PrepareForCAM(false));                                      // two joins, no gap bridged
        Assert.Equal(3, dwg.E2Plines.Count());
        // Bridging the gaps makes one join and one closing: a closed 50 × 50 square of area 2500.
        Assert.Equal(2, dwg.PrepareForCAM());                                           // the gaps: a join and the closing
        var c = Assert.Single(dwg.E2Plines, a => a.Pline.IsClosed).Pline;
        Assert.Equal(2500, Math.Abs(c.Area), 0);
        Assert.Equal(2, dwg.E2Plines.Count());
    }

    [Fact]
    public void Corners_RoundWithinTolerance_OverrideWins_BevelRunsRound()
    {
        var tech = MakeTech();
        var rect = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        rect.SHDict = new() { [SH.CornerRoundingRadius] = new DRange(0, 5), [SH.CornerRoundingTolerance] = 0.1f, [SH.NoCornerProcAngle] = 30f };
        // a square corner: r / sin45 - r = 0.1
        Assert.Equal(4, rect.Corners.Count());
        // Setting r / sin 45° − r = 0.1 gives r = 0.1·√0.5 / (1 − √0.5) ≈ 0.2414.
        Assert.Equal(0.1 * Math.Sqrt(0.5) / (1 - Math.Sqrt(0.5)), rect.GetCorner(1).Radius, 4);
        // The four square corners count at 30 and drop out at 95.
        rect.SHDict[SH.NoCornerProcAngle] = 95f;
        Assert.Empty(rect.Corners);
        var ci = new CornerInstance(rect, 2, tech, null);
        rect.AddCornerData(new CornerTreatmentOverride(ci.CD, rect.Settings) { Treatment = ECornerTreatment.DutyCycle, DwellTime = 0.5f });
        Assert.Equal(0.5f, rect.GetCorner(2).Param);
        rect.RemoveCornerOverride(2);
        ci.Refresh();
        Assert.Null(rect.CornerOverrules);
        Assert.Equal(ECornerTreatment.Standard, ci.CD.Treatment);
        // the contour panel's chamfer boxes: a top depth with no top angle, a bottom chamfer: the cut's angle is the bottom's
        var panel = Panel("TraceCutGlob", rect, tech, null);
        panel.SetField("ChamferDepthTop", 1f);
        panel.SetField("ChamferAngleBottom", 0.2f);
        panel.SetField("ChamferDepthBottom", 1f);
        // Only the bottom has an angle, so the cut's bevel is the bottom's −0.2 even with a top
        // depth set.
        Assert.Equal(-0.2f, rect.GetBevelChangeAngleAt(1));
        // a chamfer change holds from its lie on and, on a closed contour, round past the start
        rect.AddBevelChangePoint(new PlineCut.BevelChangePoint(2.5, 0.3f, false));
        // The change at 2.5 holds round past the start to lie 1. A later change at 0.5 takes over
        // before lie 1.
        Assert.Equal(0.3f, rect.GetBevelChangeAngleAt(1));
        rect.AddBevelChangePoint(new PlineCut.BevelChangePoint(0.5, -0.2f, false));
        Assert.Equal(-0.2f, rect.GetBevelChangeAngleAt(1));
    }

    [Fact]
    public void CommonLineGroup_OnePieceAndJointEdits()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeLine(new Point2(0, 0), new Point2(0, 100)));
        dwg.Add(Pline.MakeRectangle(-100, 0, 100, 100));
        var cfg = new CutConfig(new CutMachine { SHDict = [] }, "Steel", 2);
        var g = new CLGroup(dwg, cfg);
        var twin = new CLLaserCut(dwg.E2Plines.First(), cfg, CLLaserCut.EType.CommonLine);
        var island = new CLLaserCut(dwg.E2Plines.Last(), cfg, CLLaserCut.EType.Island);
        g.Add(twin);
        g.Add(island);
        island.Wirejoints.Add(1.5);
        // Making one piece moves the island's joint onto the twin line, at its middle (0, 50).
        g.MakeOnePiece(forceMakeContiguous: false);                 // the twin line holds, the piece falls free
        Assert.True(Assert.Single(g.GetTwinlineMicrojointPoints()).EQ(new Point2(0, 50)));
        Assert.Empty(island.Wirejoints);
        // The joint nearest (1, 49) is removed, and one is added on the line at y 80.
        g.RemoveMicrojointAt(new Point2(1, 49));
        g.AddMicrojointAt(new Point2(2, 80));
        Assert.True(Assert.Single(g.GetTwinlineMicrojointPoints()).EQ(new Point2(0, 80)));
        g.MicrojointAllIslands();
        Assert.Single(island.Wirejoints);
    }

    [Fact]
    public void TraceData_LeadThenContour_NeutralFromNodeZero_AndCloneOntoSimilar()
    {
        var tech = MakeTech();
        var rect = tech.AllSteps.OfType<PlineCut>().Single(a => a.IsInner && !a.Contour.IsCircle);
        var td = rect.TD0;
        // The lead ends where the contour starts, and the profile is the lead followed by the
        // trace.
        Assert.True(td.AppProfile.P2.EQ(rect.ApproachBase) && td.Profile.P1.EQ(rect.Start));
        Assert.Equal(td.AppProfile.Count + rect.Trace.Count, td.Profile.Count);
        var tdn = rect.TDNeutral;
        // The neutral trace starts at node 0, so lie 1.5 on the contour comes right after the
        // lead's nodes.
        Assert.True(tdn.Profile.GetPointAt(tdn.AppProfile.Count + 1.5).EQ(rect.Contour.GetPointAt(1.5)));
        Assert.True(rect.Contour.Contains(tdn.AppProfile.P1) == EContainment.Yes);    // pierce in the hole's slug
        Assert.False(rect.IsMacroShape);
        Assert.True(tech.AllSteps.OfType<PlineCut>().Single(a => a.Contour.IsCircle).IsMacroShape);
        var other = new E2Pline(Pline.MakeRectangle(10, 10, 50, 50));
        // The clone takes the other entity and leaves the source on its own.
        var copy = rect.Clone(other);
        Assert.Same(other, copy.Entity);
        Assert.Same(rect.EntityPline, rect.Entity);
    }
}
