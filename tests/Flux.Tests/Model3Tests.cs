using Geo3D;

namespace Flux.Tests;

public class Model3Tests
{
    /// <summary>
    /// T is the thickness, R the radius and K the K-factor of every bend in these tests.
    /// </summary>
    const double T = 2, R = 2, K = 0.4;
    /// <summary>
    /// W is the flat length of a 90° bend. As the flex checks below bear out, it is (π/2)(R + K·T)
    /// = 1.5708 · 2.8 ≈ 4.398.
    /// </summary>
    static readonly double W = BendRule.Allowance(Math.PI / 2, R, T, K);

    /// <summary>A 200 x 120 flat with two 90° bend lines along X at y = 30 and y = 90 (up, or the second one down).</summary>
    static Part UChannel(bool secondDown = false)
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 120));
        dwg.Entities.Add(new E2Bendline([new(0, 30), new(200, 30)], Math.PI / 2, T, R) { KFactor = K });
        dwg.Entities.Add(new E2Bendline([new(0, 90), new(200, 90)], (secondDown ? -1 : 1) * Math.PI / 2, T, R) { KFactor = K });
        var part = new Part { Dwg = dwg, Thickness = T };
        Assert.True(part.DoFoldTo3D());
        return part;
    }

    /// <summary>A 200 x 100 blank with one 90° bend line along X at y = 50.</summary>
    static (Part, E2Bendline) Blank()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 100));
        var bend = new E2Bendline([new(0, 50), new(200, 50)], Math.PI / 2, T, R) { KFactor = K };
        dwg.Entities.Add(bend);
        return (new Part { Dwg = dwg, Thickness = T }, bend);
    }

    [Fact]
    public void Save_InTheModelViewAfterATickOnTheFlexPanel_WritesTheFlatWithIt()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);
        editor.ShowModel();                                                 // 3, PreBent ticked on the bend's panel, save, reopen
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        // The Current editor is static. It is set only for the panel's action and is always
        // cleared in finally.
        try { CoreJobTests.Panel((Glob)CoreJobTests.New("E3FlexGlob", part.Model.Flexes.Single())).Single(a => a.Tag == EGTag.PreBent).Value = true; }
        finally { typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null); }
        var file = Path.Combine(Path.GetTempPath(), "flux-ticked.fx");
        try
        {   Assert.True(part.SaveFX(file));
            var back = Part.LoadFX(file, Part.EFXLoadFlags.All).Dwg;
            // The reopened flat must still have its one bend line, with the tick made in the model
            // view.
            Assert.Equal((1, true), (back.Bendlines.Count(), back.Bendlines.Single().IsPreBent));
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void Fold_TurnsTheFlangesAboutTheBendLines()
    {
        var m = UChannel().Model;
        Assert.Equal(3, m.Planes.Count());
        Assert.Equal(2, m.Flexes.Count());
        var web = m.Baseplane;
        // The web is the 60 mm between the lines less half of W on each side: 200 · (60 - 4.398) ≈
        // 11120.4.
        Assert.Equal(200 * (60 - W), web.Area, 2);   // the cut keeps 6 decimals
        Assert.Equal(2, web.Windward.Count());
        // both legs stand up: normals along ∓Y, far edges at the bend's outer setback plus the flat leg length
        var legs = m.Planes.Where(a => a != web).ToList();
        Assert.All(legs, a => Assert.Equal(0, a.ThickVector.Z, 9));
        // The two legs face opposite ways, so the dot product of their normals is -1.
        Assert.Equal(-1, legs[0].ThickVector.Normalized().Dot(legs[1].ThickVector.Normalized()), 9);
        var b = m.Bound;
        // Top of a leg = outer setback R + T plus the flat leg 30 - W/2 ≈ 4 + 27.801 = 31.801.
        Assert.Equal(R + T + 30 - W / 2, b.ZMax, 6);
        Assert.Equal(0, b.ZMin, 6);
        // Outside width = web 55.602 + 2 · (R + T) = 63.602.
        Assert.Equal(60 - W + 2 * (R + T), b.YMax - b.YMin, 6);
        // a down bend puts its leg below the web
        var z = UChannel(secondDown: true).Model.Bound;
        // A down leg reaches R + 30 - W/2 ≈ 29.801 below z = 0, without the T of the up case.
        Assert.Equal(-(R + 30 - W / 2), z.ZMin, 6);
    }

    [Fact]
    public void Unfold_GivesBackTheFlatAndItsBendLines()
    {
        var part = UChannel(secondDown: true);
        // The drawing is dropped so the flat can only come from the model.
        part.Dwg = null;
        Assert.True(part.DoUnfold());
        var dwg = part.Dwg;
        var outline = Assert.Single(dwg.E2Plines).Pline;
        Assert.Equal(200 * 120, outline.Area, 3);
        Assert.Equal(0, dwg.Bound.XMin, 6);
        Assert.Equal(120, dwg.Bound.YMax - dwg.Bound.YMin, 6);
        var lines = dwg.Bendlines.OrderBy(a => a.Pts[0].Y).ToList();
        // Positions are taken from the flat's own YMin, since only X is checked to start at 0.
        Assert.Equal([30.0, 90.0], lines.Select(a => Math.Round(a.Pts[0].Y - dwg.Bound.YMin, 6)));
        Assert.Equal(Math.PI / 2, lines[0].Angle, 9);
        Assert.Equal(-Math.PI / 2, lines[1].Angle, 9);
        Assert.All(lines, a => { Assert.Equal(K, a.KFactor, 9); Assert.Equal(R, a.Radius, 9); Assert.Equal(200, a.Pts[0].DistTo(a.Pts[^1]), 6); });
        // no model, no unfolding
        Assert.False(new Part().DoUnfold(EDoFlags.Silent));
    }

    [Fact]
    public void Flex_KeepsRadiusKFactorAndDeductionConsistent()
    {
        var m = UChannel().Model;
        var flex = m.Flexes.First();
        var leg = (E3Plane) flex.Windward.Single();
        Assert.Equal(BendRule.Deduction(Math.PI / 2, R, T, K), flex.Deduction, 9);
        Assert.Equal(W, flex.FlatLength, 9);
        // Setting the deduction changes the K-factor through KFromDeduction. Radius and angle stay
        // as they are, and the deduction reads back as 5.
        flex.Deduction = 5;
        Assert.Equal(BendRule.KFromDeduction(5, Math.PI / 2, R, T), flex.KFactor, 9);
        Assert.Equal(5, flex.Deduction, 9);
        // a bigger radius moves the leg out with the bend
        double top = leg.Xfm.DZ;
        flex.Radius = 5;
        // A radius 3 larger lifts the leg by the same 3.
        Assert.Equal(top + 3, leg.Xfm.DZ, 6);
        // The flat length divided by the angle is R + K·T, here using the new radius 5 and the K
        // that a deduction of 5 gave.
        Assert.Equal(BendRule.KFromDeduction(5, Math.PI / 2, R, T) * T + 5, flex.FlatLength / (Math.PI / 2), 9);
    }

    [Fact]
    public void Measures_BetweenPlanes_FromTheirFrames()
    {
        var m = UChannel().Model;
        var web = m.Baseplane;
        var legs = m.Planes.Where(a => a != web).ToList();
        // parallel legs: the distance of one frame's origin from the other's plane (Measure3D's parallel case)
        var (a, b) = (legs[0].HandleCS, legs[1].HandleCS);
        Assert.Equal(1, Math.Abs(a.VecZ.CosineToAlreadyNormalized(b.VecZ)), 9);
        // The legs are parallel, so their gap is a point-to-plane distance equal to the 63.602
        // outside width.
        Assert.Equal(60 - W + 2 * (R + T), b.Org.DistTo(b.Org.SnapToPlane(a.PlaneDef)), 6);
        // web and leg meet at a right angle along their line of intersection
        var c = web.HandleCS;
        Assert.NotNull(c.PlaneDef.Intersect(a.PlaneDef));
        Assert.Equal(Math.PI / 2, c.VecZ.AngleTo(a.VecZ), 9);
        Assert.Equal(200 * (60 - W), web.OuterArea, 2);
    }

    [Fact]
    public void SwitchTo3D_FoldsAgain_WhenTheModelComesFromTheDrawing()
    {
        var (part, bend) = Blank();
        part.DoSwitchTo3D();                                                // key 3: PartEditor.ShowModel
        Assert.Equal(Math.PI / 2, part.Model.Flexes.Single().Spine.Angle, 9);
        part.Dwg.Add(Pline.MakeCircle(new Point2(100, 75), 10));
        bend.Angle = Math.PI / 4;
        part.DoSwitchTo3D();
        Assert.Equal(Math.PI / 4, part.Model.Flexes.Single().Spine.Angle, 9);
        // The circle at (100,75) with r10 spans y 65..85, so it falls wholly on the flange above y
        // 50.
        Assert.Equal(3, part.Model.Planes.Sum(a => a.TrueShape.Length));   // two flanges and the hole
        // a model read from a 3D file stays as it is
        part.Info.IsSrc3D = true;
        var model = part.Model;
        // A model marked as read from 3D is kept as the same object, not folded again.
        part.DoSwitchTo3D();
        Assert.Same(model, part.Model);
    }

    [Fact]
    public void FlexEdits_AreWhatTheFlatIsUnfoldedFrom()
    {
        var (part, _) = Blank();
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // a part once bent
        var dwg = part.Dwg;
        part.BendTech.UpdateFlexKFactors(false);                            // BendAgent: its bending keeps its flat
        // Updating the K-factors must keep the very same drawing object, not a new flat.
        Assert.Same(dwg, part.Dwg);
        part.DoSwitchTo3D();
        var flex = part.Model.Flexes.Single();
        flex.Radius = 5;                                                    // E3FlexGlob's Radius and K rows (then they refresh the panel's window)
        flex.KFactor = 0.3;
        part.DoSwitchTo3D();                                                // key 3: PartEditor.ShowModel
        Assert.Equal((5, 0.3), (part.Model.Flexes.Single().Radius, part.Model.Flexes.Single().KFactor));
        // Key 2 unfolds only when the flex edit has dropped the flat.
        Assert.True(part.Dwg != null || part.DoUnfold());                   // key 2: PartEditor.ShowDrawing
        Assert.Equal((5, 0.3), (part.Dwg.Bendlines.Single().Radius, part.Dwg.Bendlines.Single().KFactor));
    }

    [Fact]
    public void Bending_AfterAFlexEdit_IsMadeFromTheFlatUnfoldedAgain()
    {
        var (part, _) = Blank();
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // B: PartEditor.ShowBending
        part.DoSwitchTo3D();                                                // back to the model view
        var flex = part.Model.Flexes.Single();
        flex.Radius = 5;                                                    // E3FlexGlob's Radius and K rows
        flex.KFactor = 0.3;
        Assert.True(part.DoUnfold());                                       // key 2 (the flat was dropped)
        part.DoSwitchTo3D();                                                // key 3
        Assert.Equal(EResult.OK, part.DoSwitchToBending());                 // B again
        var op = part.BendTech.Ops.Single();
        // The op must carry the edited radius and K, its line must belong to the current drawing,
        // and it must bend exactly one flex.
        Assert.Equal((5, 0.3, true, 1), (op.Radius, op.KFactor, part.Dwg.Entities.Contains(op.Lines[0]), op.Flexes.Length));
    }

    [Fact]
    public void Bending_ByF6OrTheViewChooser_AfterAFlexEdit_IsWhatKeyBMakes()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);                                  // not the current editor: its views make no agent (they reach WPF)
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // B: PartEditor.ShowBending (its Hourglass is WPF)
        editor.ShowModel();                                                 // key 3
        part.Model.Flexes.Single().KFactor = 0.3;                           // E3FlexGlob's K row
        editor.NextSkin();                                                  // F6: the model view to the bending
        var op = part.BendTech.Ops.Single();                                // what BendAgent takes
        // The radius is still 2 because only K was edited.
        Assert.Equal((EPartView.Bending, 2, 0.3, true, 1), (editor.Skin, op.Radius, op.KFactor, part.Dwg?.Entities.Contains(op.Lines[0]) == true, op.Flexes.Length));
        part.BendTech.UpdateFlexKFactors(false);                            // BendAgent: a manual sequence ended
        editor.ShowDrawing();                                               // key 2
        Assert.Equal(0.3, part.Dwg.Bendlines.Single().KFactor);
        editor.ShowModel();
        part.Model.Flexes.Single().Radius = 5;                              // E3FlexGlob's Radius row
        editor.ShowDrawing();                                               // keys 2, 3, 2
        editor.ShowModel();
        editor.ShowDrawing();
        editor.DocSkin = "Bending";                                         // the tab's view chooser (DocumentTab.MakeTab)
        op = part.BendTech.Ops.Single();
        Assert.Equal((5, 0.3, true, 1), (op.Radius, op.KFactor, part.Dwg?.Entities.Contains(op.Lines[0]) == true, op.Flexes.Length));
        editor.ShowDrawing();                                               // key 2, the bend line deleted, then B: said once
        part.Dwg.Entities.Remove(part.Dwg.Bendlines.Single());
        var said = new List<string>();
        // OutHook is static and is cleared in finally. It collects every message the calls below
        // print.
        FX.OutHook = (kind, text, args) => said.Add(text);                  // as MConsole.Out
        try { Assert.Equal(EResult.Failed, part.DoSwitchToBending()); editor.DocSkin = "Bending"; }   // B: ShowBending's call, then its view
        finally { FX.OutHook = null; }
        // The message is said once, even though both the call and the view chooser asked for
        // Bending.
        Assert.Equal(["The part has no bends."], said);
    }

    [Fact]
    public void Bending_AfterTheLastBendLineIsDeleted_IsGoneForBF6AndTheChooser()
    {
        foreach (var keyB in new[] { true, false })                         // B then F6, or F6 at once
        {
            var (part, _) = Blank();
            var editor = new PartEditor(part);                              // not the current editor: its views make no agent (they reach WPF)
            Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // B: PartEditor.ShowBending (its Hourglass is WPF)
            editor.ShowDrawing();                                           // key 2, the bend line deleted
            part.Dwg.Entities.Remove(part.Dwg.Bendlines.Single());
            var said = new List<string>();
            FX.OutHook = (kind, text, args) => said.Add(text);              // as MConsole.Out
            try { if (keyB) Assert.Equal(EResult.Failed, part.DoSwitchToBending()); }   // B: ShowBending's call, then it shows what is left
            finally { FX.OutHook = null; }
            Assert.Equal(keyB ? ["The part has no bends."] : [], said);
            editor.NextSkin();                                              // F6 from the drawing: the model
            editor.DocSkin = "Bending";                                     // the tab's view chooser (DocumentTab.MakeTab)
            // With no bend line left, the bending is gone, F6 stops at the model, and the chooser
            // no longer offers Bending.
            Assert.Equal((null, EPartView.Model, false), (part.BendTech, editor.Skin, editor.DocSkins.Contains("Bending")));
        }
        var (p, _) = Blank();                                               // B, L, 2, the line deleted, 3, a thickness typed in the model view: the
        var ed = new PartEditor(p);                                         // chooser's Bending falls back to the cutting, of the flat unfolded again
        Assert.Equal(EResult.OK, p.DoSwitchToBending(EDoFlags.None, new BendMachine()));
        ed.ShowCutting();
        ed.ShowDrawing();
        p.Dwg.Entities.Remove(p.Dwg.Bendlines.Single());
        ed.ShowModel();
        Assert.True(p.Model.UpdateThickness(T, 3, false));                  // PartEditor.OnThicknessKeydown
        (p.Thickness, p.Dwg) = (3, null);
        ed.DocSkin = "Bending";
        // Bending falls back to the cutting, and the cutting uses the newly unfolded flat, not the
        // old drawing.
        Assert.Equal((null, EPartView.Cutting, true), (p.BendTech, ed.Skin, p.CutTech.Dwg == p.Dwg));
    }

    [Fact]
    public void Model_ByF6OrTheViewChooser_AfterADrawingEdit_IsWhatKey3Folds()
    {
        foreach (var chooser in new[] { false, true })
        {   var (part, _) = Blank();
            var editor = new PartEditor(part);                              // not the current editor: its views make no agent (they reach WPF)
            void ToModel() { if (chooser) editor.DocSkin = "Model"; else editor.NextSkin(); }   // the tab's view chooser, or F6 from the drawing
            editor.ShowModel();                                             // 3, 2, a circle r10 at (100,25) with the Circle tool, then F6
            editor.ShowDrawing();
            var circle = CoreJobTests.Tool("CircleMaker", part.Dwg, 2, 4);
            CoreJobTests.Type(circle, 100, 25);
            CoreJobTests.SetField(circle, "mR", 10.0);                      // what typing R leaves (its TypedIn shows R and D on the mode bar, WPF)
            CoreJobTests.Call(circle, "RunCompleted");
            ToModel();
            // Two outlines come back: the outer one and the hole at (100,25).
            Assert.Equal((EPartView.Model, 2), (editor.Skin, SheetUnfolder.Unfold(part.Model).E2Plines.Count()));   // the outline and the hole
            part.Model.Flexes.Single().Radius = 5;                          // E3FlexGlob's Radius row, then 2
            editor.ShowDrawing();
            // 100 + (π/2)(5 - 2) = 104.7124 is the flat after the radius went from 2 to 5.
            Assert.Equal((104.7124, 2), (Math.Round(part.Dwg.Bound.YMax - part.Dwg.Bound.YMin, 4), part.Dwg.E2Plines.Count()));
            editor.ShowModel();                                             // 3, 2, the bend line deleted, F6: no flex
            editor.ShowDrawing();
            part.Dwg.Entities.Remove(part.Dwg.Bendlines.Single());
            ToModel();
            Assert.Equal((EPartView.Model, 0), (editor.Skin, part.Model.Flexes.Count()));
        }
    }

    [Fact]
    public void Bending_AfterABendLineDeletedAndDrawnAgain_FindsTheBendOfEachLine()
    {
        var (part, _) = Blank();                                            // a second line at y 80: 3, B, 2, that line deleted and drawn again, B
        part.Dwg.Entities.Add(new E2Bendline([new(0, 80), new(200, 80)], Math.PI / 2, T, R) { KFactor = K });
        var editor = new PartEditor(part);
        editor.ShowModel();
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // ShowBending's Hourglass is WPF
        editor.ShowDrawing();
        part.Dwg.Entities.Remove(part.Dwg.Bendlines.Last());
        var tool = CoreJobTests.Tool("BendlineMaker", part.Dwg, 2, 4);     // the bend line tool, (0,80) to (200,80) typed, Enter: the same line
        CoreJobTests.Type(tool, 0, 80, 200, 80);
        // MakeBendline's result is set into mBendline so RunCompleted finds a finished line.
        CoreJobTests.SetField(tool, "mBendline", CoreJobTests.Call(tool, "MakeBendline", 1));   // what its DrawMore leaves (Completed's UI.CtrlPressed is WPF)
        CoreJobTests.Call(tool, "RunCompleted");
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, part.BendTech.BMachine));
        // Each op has one flex only if the redrawn line was matched to its bend.
        Assert.All(part.BendTech.Ops, op => Assert.Single(op.Flexes));    // the bend its view, panels and backgauge stand the part by
    }

    [Fact]
    public void Bending_AfterFlipUnfoldingInTheModelView_GaugesTheEdgeItPosesBehindTheDie()
    {
        var dwg = new Drawing2();                                           // the 200 x 120 plate bent at x 60: 3, Flip unfolding on a plane's panel, B
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 120));
        dwg.Entities.Add(new E2Bendline([new(60, 0), new(60, 120)], Math.PI / 2, T, R) { KFactor = K });
        var part = new Part { Dwg = dwg, Thickness = T };
        var editor = new PartEditor(part);
        editor.ShowModel();
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        try
        {   CoreJobTests.Panel((Glob)typeof(Part).Assembly.GetType("Flux.E3PlaneGlob", true).GetMethod("Make", [typeof(E3PlaneVM)]).Invoke(null, [new E3PlaneVM(part.Model.Planes.First())]))
                .OfType<GButton>().Single(b => b.Tag == EGTag.FlipUnfolding).Action();
        }
        finally { typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null); }
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, new BendMachine()));   // ShowBending's Hourglass is WPF
        // The bend line is at x 60, so the gauged edge lies 60 from it.
        BendTests.GaugedBehind(part.BendTech, 60);                          // the X in the program is the edge the simulation stands behind the die
    }

    [Fact]
    public void Cutting_AfterAFlexEdit_CutsTheFlatUnfoldedAgain()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);
        editor.ShowCutting();                                               // L
        editor.ShowModel();                                                 // key 3
        part.Model.Flexes.Single().Radius = 5;                              // E3FlexGlob's Radius row
        editor.ShowDrawing();                                               // key 2
        editor.ShowCutting();                                               // L
        Assert.Same(part.Dwg, part.CutTech.Dwg);
        // The cutting uses the reunfolded flat: 100 + (π/2)(5 - 2) = 104.7124.
        Assert.Equal(104.7124, part.CutTech.Dwg.Bound.YMax - part.CutTech.Dwg.Bound.YMin, 4);
        editor.ShowModel();
        part.Model.Flexes.Single().Radius = 8;
        editor.NextSkin();                                                  // F6: the model view to the cutting
        Assert.Equal(EPartView.Cutting, editor.Skin);
        // F6 from the model also recuts the flat unfolded again, not the one before radius 8.
        Assert.Same(part.Dwg, part.CutTech.Dwg);
    }

    [Fact]
    public void Layout_ByKeyNAfterAModelEdit_LaysOutTheFlatUnfoldedAgain()
    {
        // Each key string is replayed in order. With T = 3 the height is 100 + (π/2)(2 + 1.2) - W
        // ≈ 100.628.
        foreach (var (keys, high) in new[] { ("L3RN", 104.7124), ("L3R2N", 104.7124), ("N3RN", 104.7124), ("LN3R2LN", 104.7124),
                                             ("L3TN", 100 + BendRule.Allowance(Math.PI / 2, R, 3, K) - W) })
        {   var (part, _) = Blank();
            var editor = new PartEditor(part);
            foreach (var key in keys)
                switch (key)
                {   case 'L': editor.ShowCutting(); break;
                    case 'N': editor.ShowLayout(); break;
                    case '2': editor.ShowDrawing(); break;
                    case '3': editor.ShowModel(); break;
                    case 'R': part.Model.Flexes.Single().Radius = 5; break;            // E3FlexGlob's Radius row
                    case 'T': Assert.True(part.Model.UpdateThickness(T, 3, false));   // PartEditor.OnThicknessKeydown in the model view
                              part.Thickness = 3; part.Dwg = null; break;
                }
            // The layout's single placement must come from the current cutting and its current
            // flat.
            var tech = part.Layout.Children.Single().OriginalTech;
            Assert.Equal((EPartView.Layout, true, true), (editor.Skin, tech == part.CutTech, tech.Dwg == part.Dwg));
            Assert.Equal(high, tech.Dwg.Bound.YMax - tech.Dwg.Bound.YMin, 4);
        }
    }

    [Fact]
    public void LayoutView_HasTheLayoutTheTabReads_AfterAGroup_OrIsLeftAfterAnUndo()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);
        // Undo.Site is shared state and is always disposed in finally.
        Undo.Site = editor;                                                 // as PartEditor.Activate with FLUX_EXPERIMENTAL=UndoBend
        try
        {   editor.ShowCutting();                                           // L, N, a copy of the placement (PlacementMover's clone), both grouped
            editor.ShowLayout();
            var lay = part.Layout;
            var p = lay.Children.Single();
            // A second placement 150 above the first, so the group has two members.
            lay.Children.Add(new FlatArranger.Placement(p.Tech, p.Pt + new Vector2(0, 150), p.Angle));
            CoreJobTests.Panel((Glob)CoreJobTests.New("PlacementsGlob", new object[] { lay.Children.ToArray() })).OfType<GButton>().Single(a => a.Tag == EGTag.Group).Action();
            Assert.Equal((lay, EPartView.Layout), (part.Layout, editor.Skin));     // the tab's text reads Part.Layout.PartCount in the Layout view
            // After the undo the layout is null and the view returns to Cutting.
            Assert.True(Undo.Revert());                                     // Undo: the flat restored is another drawing, so no layout
            Assert.Equal((null, EPartView.Cutting), (part.Layout, editor.Skin));
        }
        finally { Undo.Dispose(editor); }
    }

    [Fact]
    public void LayoutView_StaysThePartsLayout_AfterAddPartsInItsLayoutTab()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);
        editor.ShowCutting();                                               // L, N, JobEdit: DocCmds opens Part.Layout in a LayEditor (its tab is WPF)
        editor.ShowLayout();
        var lay = new LayEditor(part.Layout).Layout;
        var file = Path.Combine(Path.GetTempPath(), "flux-100x50.fx");
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        try
        {   Assert.True(new Part { Dwg = dwg, Thickness = T }.SaveFX(file));
            // The part is reopened from a file with only the Base flags, as the layout's Add parts
            // does.
            var other = FX.LoadPart(file, Part.EFXLoadFlags.Base, null);    // Add parts: LayEditor.InsertParts (its MsgBox, for another material, is WPF)
            other.Info.FileName = file;
            Assert.True(lay.Config.IsPartMaterialOK(other.Info) && lay.ComputePosAndAddParts([other]));
        }
        finally { File.Delete(file); }
        Assert.Equal((lay, true), (part.Layout, editor.DocSkins.Contains("Layout")));   // back in the part's tab: its view, the chooser's Layout
        editor.ShowLayout();                                                // N
        // After the part is added to the layout, it holds two parts.
        Assert.Equal((lay, EPartView.Layout, 2), (part.Layout, editor.Skin, part.Layout.PartCount));   // the tab's "2 parts" (DocDescription; its UI.WithUnit is WPF)
    }

    [Fact]
    public void Cutting_RemadeAfterAModelEdit_KeepsThePagePicked_AndThePartsSettings()
    {
        var (part, _) = Blank();
        var editor = new PartEditor(part);
        editor.ShowCutting();                                               // L, then the page command (PartCutAgent.SwitchLaserDBPage, its pick is WPF)
        var config = part.CutTech.Config;
        var pages = LaserDBBook.Get(config.Machine.Id).GetLenientPagesFor(part.Info.Material, part.Thickness,
                        part.Settings.Info.Film, part.Settings.Info.Treatment, out _).ToList();
        // A specific page is picked, so a recut must keep it rather than choose a default.
        config.LaserPage = pages.Single(a => a.PageName == "ST-5-O2").Used();
        new FluxSettings(config).Cut.Laser.AppLength = 6;                   // the part's cutting settings (SheafEdit, EPreset.CutTech)
        // Modified marks the cutting as changed so that the save writes it.
        part.CutTech.Modified = true;
        (string, double, string) Cut()
        {   var file = Path.Combine(Path.GetTempPath(), "flux-remade-cut.fx");
            try
            {   Assert.True(part.SaveFX(file));
                var outline = part.CutTech.AllSteps.OfType<PlineCut>().Single();
                return (System.Text.RegularExpressions.Regex.Match(CutNC.Write(part.CutTech.Sequence, "P"), @"F\d+").Value, outline.LeadIn.Perimeter,
                        File.ReadLines(file).Single(a => a.StartsWith("CUTCFG|")));
            }
            finally { File.Delete(file); }
        }
        // The feed comes from the page. The lead-in length 6 and the saved CUTCFG line both carry
        // AppLength 6.
        Assert.Equal(("F2200", 6, "CUTCFG|1|3|True|AppLength%20%3D%206%0A"), Cut());
        editor.ShowModel();                                                 // 3, Radius 5, 2, L
        part.Model.Flexes.Single().Radius = 5;
        editor.ShowDrawing();
        editor.ShowCutting();
        Assert.Equal(104.7124, part.CutTech.Dwg.Bound.YMax - part.CutTech.Dwg.Bound.YMin, 4);
        // After the radius edit the cutting is redone on the new flat, with the same page, feed
        // and settings.
        Assert.Equal(("F2200", 6, "CUTCFG|1|3|True|AppLength%20%3D%206%0A"), Cut());
        editor.ShowModel();                                                 // a thickness typed in the model view (OnThicknessKeydown), L
        Assert.True(part.Model.UpdateThickness(2, 1, false));
        (part.Thickness, part.Dwg) = (1, null);
        editor.ShowCutting();
        // At 1 mm the book gives another page and feed. The CUTCFG line changes only in its
        // thickness field, and AppLength stays 6.
        Assert.Equal(("F6000", 6, "CUTCFG|1|1|True|AppLength%20%3D%206%0A"), Cut());   // the book's page for 1 mm, the settings kept
    }

    [Fact]
    public void Save_AfterAModelEdit_WritesTheCuttingOfTheFlatWithThePartsSettings()
    {
        // The save is run from the Model view and again after key 2. The written cutting must be
        // the same both ways.
        foreach (var key2 in new[] { false, true })                         // L, AppLength 6, 3, Radius 5, Ctrl+S in the Model view or after 2, reopen, L
        {   var (part, _) = Blank();
            var editor = new PartEditor(part);
            editor.ShowCutting();
            new FluxSettings(part.CutTech.Config).Cut.Laser.AppLength = 6;  // the part's cutting settings (SheafEdit, EPreset.CutTech)
            editor.ShowModel();
            part.Model.Flexes.Single().Radius = 5;                          // E3FlexGlob's Radius row
            if (key2) editor.ShowDrawing();
            part.Info.FileName = Path.Combine(Path.GetTempPath(), "flux-edited-cut.fx");
            try
            {   Assert.True(editor.Save());                                 // DocCmds.Save's call (its tab update is WPF)
                // The part's own cutting settings must reach the file, whichever view saved it.
                Assert.EndsWith("|AppLength%20%3D%206%0A", File.ReadLines(part.Info.FileName).Single(a => a.StartsWith("CUTCFG|")));
                var back = FX.LoadPart(part.Info.FileName, Part.EFXLoadFlags.Base, null);
                new PartEditor(back).ShowCutting();
                Assert.Equal((6, 104.7124), (back.CutTech.AllSteps.OfType<PlineCut>().Single().LeadIn.Perimeter, Math.Round(back.CutTech.Dwg.Bound.YMax - back.CutTech.Dwg.Bound.YMin, 4)));
            }
            finally { File.Delete(part.Info.FileName); }
        }
    }

    [Fact]
    public void LayoutAndSavedCutting_AfterAMaterialOrThicknessTypedInAnotherView_AreOfThePartsMaterialAndThickness()
    {
        // Feed is the first F word of the NC text the sequence writes.
        string Feed(IStepCollection.CutSeqManager s) => System.Text.RegularExpressions.Regex.Match(CutNC.Write(s, "P"), @"F\d+").Value;
        foreach (var (aluminium, page, feed) in new[] { (true, "AL-2-N2", "F6000"), (false, "ST-5-O2", "F2200") })
        {   var (part, _) = Blank();
            var editor = new PartEditor(part);
            editor.ShowCutting();                                           // L, N, the part's cutting settings (SheafEdit, EPreset.CutTech)
            editor.ShowLayout();
            new FluxSettings(part.CutTech.Config).Cut.Laser.AppLength = 6;
            // The material is typed in the model view, or the thickness in the drawing view.
            // Either way the layout must follow the part.
            if (aluminium) { editor.ShowModel(); part.MatlName = "Aluminium"; }                // 3, the material box (OnMaterialChanged)
            else { editor.ShowDrawing(); (part.Thickness, part.Model) = (5, null); }        // 2, the thickness box (OnThicknessKeydown)
            editor.ShowLayout();                                            // N: the layout as Write code writes it (GenAllOutputs is behind the licence)
            Assert.Equal((page, feed), (part.Layout.Config.LaserPage.PageName, Feed(part.Layout.Sequence)));
            editor.ShowCutting();                                           // L, N
            Assert.Equal((page, feed, 6.0), (part.CutTech.Config.LaserPage.PageName, Feed(part.CutTech.Sequence), new FluxSettings(part.CutTech.Config).Cut.Laser.AppLength));
            editor.ShowLayout();
            // N must still lay out the part's current cutting, not an earlier copy of it.
            Assert.Equal((EPartView.Layout, part.CutTech), (editor.Skin, part.Layout.Children.Single().OriginalTech));
            var file = Path.Combine(Path.GetTempPath(), "flux-typed-matl.fx");
            try
            {   Assert.True(part.SaveFX(file));                             // save, reopen, L, N
                var back = FX.LoadPart(file, Part.EFXLoadFlags.Base, null);
                editor = new PartEditor(back);
                editor.ShowCutting();
                editor.ShowLayout();
                Assert.Equal((page, feed, 6.0), (back.Layout.Config.LaserPage.PageName, Feed(back.Layout.Sequence), new FluxSettings(back.CutTech.Config).Cut.Laser.AppLength));
            }
            finally { File.Delete(file); }
        }
    }

    [Fact]
    public void UpdateThickness_MovesThePiecesBeyondTheBend_TheFlatStaysOneOutline()
    {
        var (part, _) = Blank();
        Assert.True(part.DoFoldTo3D());
        var m = part.Model;
        Assert.True(m.UpdateThickness(2, 3, false));                       // PartEditor.OnThicknessKeydown in the model view
        var flex = m.Flexes.Single();
        var leg = flex.Windward.OfType<E3Plane>().Single();
        // The origin of the bend's tail lies in the leg's own plane, so the leg sits on the bend's
        // tail.
        Assert.Equal(0, (flex.GetTailCS().Org * leg.InvXfm).Z, 9);          // the leg stands on the bend's tail
        var flat = SheetUnfolder.Unfold(m);
        // One outline means the bend zone still joins both flanges after the thickness change.
        Assert.Single(flat.E2Plines);                                       // the bend zone meets both flanges
        // 100 + (π/2)(2 + 0.4 · 3) - W ≈ 100 + 5.027 - 4.398 = 100.628.
        Assert.Equal(100 + BendRule.Allowance(Math.PI / 2, R, 3, K) - W, flat.Bound.YMax - flat.Bound.YMin, 6);
    }

    [Fact]
    public void Fold_EachBendIsTheOutlineAlongItsLine()
    {
        // a 300 x 200 tray: a 40 mm flange on each side, 5 mm short of the corners, bent up along the base's sides
        var dwg = new Drawing2();
        // Each flange is 290 long between the corner reliefs, while its bend runs the whole 300 or
        // 200 side.
        dwg.Add(new Pline([new(0, 0), new(5, 0), new(5, -40), new(295, -40), new(295, 0), new(300, 0), new(300, 5), new(340, 5),
                           new(340, 195), new(300, 195), new(300, 200), new(295, 200), new(295, 240), new(5, 240), new(5, 200),
                           new(0, 200), new(0, 195), new(-40, 195), new(-40, 5), new(0, 5)]).Close());
        foreach (var (a, b) in new (Point2, Point2)[] { (new(0, 0), new(300, 0)), (new(300, 0), new(300, 200)),
                                                         (new(300, 200), new(0, 200)), (new(0, 200), new(0, 0)) })
            dwg.Entities.Add(new E2Bendline([a, b], Math.PI / 2, T, R) { KFactor = K });
        var part = new Part { Dwg = dwg, Thickness = T };
        Assert.True(part.DoFoldTo3D());
        // Bend lengths follow the base's sides, not the shorter flanges.
        Assert.Equal([300.0, 200, 300, 200], part.Model.Flexes.Select(a => Math.Round(a.Length, 6)));
        // The base plus four flanges.
        Assert.Equal(5, part.Model.Planes.Count());
        // a 40 mm tab on the 200 mm edge of a plate bends along its own bend line only
        dwg = new Drawing2();
        // The tab spans x 20..60, so its bend is 40 long, not the plate's 200.
        dwg.Add(new Pline([new(0, 0), new(200, 0), new(200, 100), new(60, 100), new(60, 140), new(20, 140), new(20, 100), new(0, 100)]).Close());
        dwg.Entities.Add(new E2Bendline([new(20, 100), new(60, 100)], Math.PI / 2, T, R) { KFactor = K });
        part = new Part { Dwg = dwg, Thickness = T };
        Assert.True(part.DoFoldTo3D());
        Assert.Equal(40, part.Model.Flexes.Single().Length, 6);
        // a bend line stopping short of the outline folds the plate all across
        var (blank, bend) = Blank();
        // 0.5 short at each end, the line still folds the whole plate into two planes.
        bend.Pts = [new(0.5, 50), new(199.5, 50)];
        Assert.True(blank.DoFoldTo3D());
        Assert.Equal(2, blank.Model.Planes.Count());
    }

    [Fact]
    public void Fold_ABendLineShortOfTheOutline_BendsAndUnfoldsAllAcross()
    {
        var (part, bend) = Blank();
        bend.Pts = [new(10, 60), new(190, 60)];                             // an L, the line 10 mm short of either side
        part.DoSwitchTo3D();                                                // key 3: PartEditor.ShowModel
        var flex = part.Model.Flexes.Single();
        // The line stops 10 short of each side, yet the flex runs all 200 across.
        Assert.Equal(200, flex.Length, 6);
        flex.KFactor = K;                                                   // E3FlexGlob's K row drops the flat
        Assert.True(part.Dwg != null || part.DoUnfold());                   // key 2: PartEditor.ShowDrawing
        // The whole 200 × 100 = 20000 comes back in one outline.
        Assert.Equal(20000, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
    }

    [Fact]
    public void Fold_TwoTabsOnOneEdge_WithLinesShortOfTheirSides_BendEachOnItsOwn()
    {
        var dwg = new Drawing2();                                           // a 200 x 60 plate with tabs 20..80 and 120..180, 40 high
        dwg.Add(new Pline([new(0, 0), new(200, 0), new(200, 60), new(180, 60), new(180, 100), new(120, 100), new(120, 60),
                           new(80, 60), new(80, 100), new(20, 100), new(20, 60), new(0, 60)]).Close());
        dwg.Entities.Add(new E2Bendline([new(25, 60), new(75, 60)], Math.PI / 2, T, R) { KFactor = K });
        dwg.Entities.Add(new E2Bendline([new(125, 60), new(175, 60)], Math.PI / 2, T, R) { KFactor = K });
        var part = new Part { Dwg = dwg, Thickness = T };
        part.DoSwitchTo3D();                                                // key 3: PartEditor.ShowModel
        Assert.Equal(3, part.Model.Planes.Count());
        // Each bend takes its tab's width of 60, not its line's 50.
        Assert.Equal([60.0, 60], part.Model.Flexes.Select(a => Math.Round(a.Length, 6)));
        part.Model.Flexes.First().KFactor = K;                              // E3FlexGlob's K row drops the flat
        Assert.True(part.Dwg != null || part.DoUnfold());                   // key 2: PartEditor.ShowDrawing
        // 200 · 60 + 2 · 60 · 40 = 16800.
        Assert.Equal(16800, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
    }

    [Fact]
    public void Fold_ABendLineAcrossNotches_BendsEachPieceOfItsStrip()
    {
        // Each case lists the slots' left x, the strip pieces the bend line crosses, and the flat
        // area. For example, one slot at x 90 leaves 90 and 90, with area 20000 - 20 · 70 = 18600.
        foreach (var (slots, lengths, area) in new (double[], double[], double)[] { ([90], [90, 90], 18600), ([40], [40, 140], 18600), ([50, 130], [50, 60, 50], 17200) })
        {
            var pts = new List<Point2> { new(0, 0), new(200, 0), new(200, 100) };   // a 200 x 100 plate, 20 wide slots from the top down to y 30
            // The slots are added right to left, so the outline runs along the top edge from
            // (200,100) towards (0,100).
            foreach (var x in slots.Reverse()) pts.AddRange([new(x + 20, 100), new(x + 20, 30), new(x, 30), new(x, 100)]);
            var dwg = new Drawing2();
            dwg.Add(new Pline([.. pts, new(0, 100)]).Close());
            dwg.Entities.Add(new E2Bendline([new(0, 50), new(200, 50)], Math.PI / 2, T, R) { KFactor = K });
            var editor = new PartEditor(new Part { Dwg = dwg, Thickness = T });
            // The second round folds a flat that was itself unfolded from the model.
            for (int i = 0; i < 2; i++)                                     // 3, 2, then folded back and unfolded again
            {
                editor.ShowModel();                                         // key 3
                Assert.Equal(slots.Length + 2, editor.Part.Model.Planes.Count());
                Assert.Equal(lengths, editor.Part.Model.Flexes.Select(a => Math.Round(a.Length, 6)));
                editor.Part.Model.Flexes.First().KFactor = K;               // E3FlexGlob's K row drops the flat
                editor.ShowDrawing();                                       // key 2
                Assert.Equal(area, Assert.Single(editor.Part.Dwg.E2Plines).Pline.Area, 3);
            }
        }
    }

    [Fact]
    public void Fold_ASlotEndingInTheBendZone_FoldsEveryPieceOfThePlate()
    {
        // The bend zone is 50 ± W/2, that is 47.8..52.2. Area = 20000 - 20 · (100 - y), for
        // example 19020 at y 51.
        foreach (var (x, y, area) in new (double, double, double)[] { (90, 51, 19020), (90, 50, 19000), (90, 49, 18980), (40, 50, 19000) })
        {
            var dwg = new Drawing2();                                       // the 200 x 100 plate, a 20 wide slot from the top into the zone (47.8..52.2)
            dwg.Add(new Pline([new(0, 0), new(200, 0), new(200, 100), new(x + 20, 100), new(x + 20, y), new(x, y), new(x, 100), new(0, 100)]).Close());
            dwg.Entities.Add(new E2Bendline([new(0, 50), new(200, 50)], Math.PI / 2, T, R) { KFactor = K });
            var editor = new PartEditor(new Part { Dwg = dwg, Thickness = T });
            editor.ShowModel();                                             // key 3
            Assert.Equal(3, editor.Part.Model.Planes.Count());
            // The slot splits the far side into two pieces, both beyond the one bend.
            Assert.Equal(2, editor.Part.Model.Flexes.Single().Windward.Count());
            editor.Part.Model.Flexes.First().KFactor = K;                   // E3FlexGlob's K row drops the flat
            editor.ShowDrawing();                                           // key 2
            Assert.Equal(area, Assert.Single(editor.Part.Dwg.E2Plines).Pline.Area, 3);
            Assert.Single(editor.Part.Dwg.Bendlines);
        }
    }

    /// <summary>The 200 x 100 plate bent at y 50 (and on the lines given), the centred slot from the top down to y 50 (in the bend zone): key 3, F.</summary>
    static PartEditor SlotToTheBend(params Point2[] lines)
    {
        var dwg = new Drawing2();
        dwg.Add(new Pline([new(0, 0), new(200, 0), new(200, 100), new(110, 100), new(110, 50), new(90, 50), new(90, 100), new(0, 100)]).Close());
        // The base line (0,50)-(200,50) goes first, then the extra ends, taken in pairs.
        foreach (var ends in lines.Prepend(new(200, 50)).Prepend(new(0, 50)).Chunk(2))
            dwg.Entities.Add(new E2Bendline(ends, Math.PI / 2, T, R) { KFactor = K });
        var editor = new PartEditor(new Part { Dwg = dwg, Thickness = T });
        editor.ShowModel();                                                 // key 3
        Assert.Equal(EResult.OK, editor.Part.DoSwitchToFolding(EDoFlags.None, new FoldMachine { SHDict = [] }));   // F: ShowFolding's UI.PickMC picks from a list (WPF)
        editor.ShowFolding();
        return editor;
    }

    /// <summary>Use as base plane on the fold view's panel of the piece picked.</summary>
    internal static void UseAsBasePlane(PartEditor editor, E3Plane piece)
    {
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        try
        {   var use = CoreJobTests.Panel((Glob)typeof(Part).Assembly.GetType("Flux.E3PlaneGlob", true).GetMethod("Make", [typeof(E3PlaneVM)]).Invoke(null, [new E3PlaneVM(piece)]))
                .OfType<GButton>().Single(b => b.Tag == EGTag.UseAsBasePlane);
            // mSkin is set to Unfold for the action and then put back, so the fold view's state is
            // kept.
            var skin = typeof(PartEditor).GetField("mSkin", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var was = skin.GetValue(editor);
            skin.SetValue(editor, EPartView.Unfold);
            use.Action();                                                   // (its TmpSkin(Unfold) would make the model view's agent: WPF)
            skin.SetValue(editor, was);                                     // the fold view again, as TmpSkin leaves it
        }
        finally { typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null); }
    }

    [Fact]
    public void Fold_ASlotEndingInTheBendZone_KeepsEveryPieceWhenAPieceIsUsedAsTheBasePlane()
    {
        var editor = SlotToTheBend();
        var part = editor.Part;
        var (piece, fold) = (part.Model.Planes.Last(), part.FoldTech);
        UseAsBasePlane(editor, piece);                                      // the fold view's panel of a piece beyond the bend, picked
        Assert.Same(piece, part.Model.Baseplane);
        Assert.NotSame(fold, part.FoldTech);                                // folded again from the piece
        part.Model.Flexes.First().KFactor = K;                              // E3FlexGlob's K row drops the flat
        editor.ShowDrawing();                                               // key 2
        // 20000 - 20 · 50 = 19000.
        Assert.Equal(19000, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
        Assert.Single(part.Dwg.Bendlines);
    }

    [Fact]
    public void Fold_ASlotEndingInTheBendZone_KeepsEveryPieceWhenTwoPiecesAreUsedAsTheBasePlaneInTurn()
    {
        // Every ordered pair of distinct pieces.
        foreach (var (a, b) in new[] { (0, 1), (0, 2), (1, 0), (1, 2), (2, 0), (2, 1) })
        {
            var editor = SlotToTheBend();
            var part = editor.Part;
            // The base comes first, then the pieces beside the slot by X, left before right.
            var pieces = part.Model.Planes.OrderBy(p => p == part.Model.Baseplane ? -1 : p.HandleCS.Org.X).ToArray();   // the bottom, left, right
            if (a != 0) UseAsBasePlane(editor, pieces[a]);                  // (the base's own button is disabled)
            var fold = part.FoldTech;
            UseAsBasePlane(editor, pieces[b]);
            Assert.Same(pieces[b], part.Model.Baseplane);
            Assert.NotSame(fold, part.FoldTech);                            // folded again from the second piece
            part.Model.Flexes.First().KFactor = K;                          // E3FlexGlob's K row drops the flat
            editor.ShowDrawing();                                           // key 2
            Assert.Equal(19000, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
        }
    }

    [Fact]
    public void Folding_OfASlotEndingInTheBendZone_FoldsEveryBendWithEachPieceAsTheBasePlane()
    {
        for (int i = 1; i < 5; i++)
        {
            var editor = SlotToTheBend(new(0, 80), new(90, 80), new(110, 80), new(200, 80));   // a flange on each piece beside the slot
            UseAsBasePlane(editor, editor.Part.Model.Planes.ElementAt(i));
            // Three bends, whichever piece is the base.
            Assert.Equal(3, editor.Part.FoldTech.Ops.Count);               // the bends of the base's piece beside it, and beyond, too
        }
    }

    [Fact]
    public void Fold_ASlotEndingInTheBendZoneOnTheBaseSide_FoldsEveryPieceWithEachPieceAsTheBase()
    {
        // Each case gives the line, the slot end, the mirror and the area. For example, 20000 - 20
        // · (100 - 19) = 18380. The zone is 17.8..22.2 about the line at 20.
        foreach (var (line, y, mirror, area) in new (double, double, bool, double)[] { (20, 19, false, 18380), (20, 20, false, 18400), (20, 21, false, 18420), (20, 19, true, 18380), (30, 29, false, 18580) })
            for (int i = -1; i < 3; i++)                                    // as folded, then each piece used as the base plane
            {
                // The mirror flips y to 100 - y.
                Point2 P(double x, double v) => new(x, mirror ? 100 - v : v);   // the mirror: line at y 80, the slot from the bottom up to y 81
                Point2[] pts = [P(0, 0), P(200, 0), P(200, 100), P(110, 100), P(110, y), P(90, y), P(90, 100), P(0, 100)];
                var dwg = new Drawing2();                                   // the 200 x 100 plate, a 20 wide slot from the top into the zone on the larger flange's side
                // Mirroring reverses the outline's turning sense, so the points are also reversed
                // to keep it.
                dwg.Add(new Pline(mirror ? pts.Reverse() : pts).Close());
                dwg.Entities.Add(new E2Bendline([P(0, line), P(200, line)], Math.PI / 2, T, R) { KFactor = K });
                var editor = new PartEditor(new Part { Dwg = dwg, Thickness = T });
                var part = editor.Part;
                editor.ShowModel();                                         // key 3
                Assert.Equal(3, part.Model.Planes.Count());
                // -1 leaves the model as folded. The base is skipped because its own button is
                // disabled.
                if (i >= 0 && part.Model.Planes.ElementAt(i) is var piece && piece != part.Model.Baseplane)   // (the base's own button is disabled)
                {
                    Assert.Equal(EResult.OK, part.DoSwitchToFolding(EDoFlags.None, new FoldMachine { SHDict = [] }));   // F: ShowFolding's UI.PickMC (WPF)
                    editor.ShowFolding();
                    var fold = part.FoldTech;
                    UseAsBasePlane(editor, piece);
                    Assert.Same(piece, part.Model.Baseplane);
                    Assert.NotSame(fold, part.FoldTech);                    // folded again from the piece
                }
                part.Model.Flexes.First().KFactor = K;                      // E3FlexGlob's K row drops the flat
                editor.ShowDrawing();                                       // key 2
                Assert.Equal(area, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
            }
    }

    [Fact]
    public void Fold_TwoBendLinesMeeting_BendsBoth()
    {
        var (part, bend) = Blank();
        bend.Pts = [new(0, 20), new(200, 20)];
        // The second line runs from the top edge to the first line, so the two lines meet in a T.
        part.Dwg.Entities.Add(new E2Bendline([new(150, 100), new(150, 20)], Math.PI / 2, T, R) { KFactor = K });   // from the top edge to the first line
        var editor = new PartEditor(part);
        editor.ShowModel();                                                 // key 3
        Assert.Equal(2, part.Model.Flexes.Count());
        part.Model.Flexes.First().KFactor = K;                              // E3FlexGlob's K row drops the flat
        editor.ShowDrawing();                                               // key 2
        // The full 200 × 100 area and both lines come back.
        Assert.Equal((20000, 2), (Math.Round(Assert.Single(part.Dwg.E2Plines).Pline.Area, 3), part.Dwg.Bendlines.Count()));
    }

    [Fact]
    public void Fold_AHoleAcrossTheBend_IsInTheFlatAgain()
    {
        var (part, bend) = Blank();
        bend.Pts = [new(0, 60), new(200, 60)];
        part.Dwg.Add(Pline.MakeCircle(new Point2(100, 60), 8));
        part.Dwg.Add(Pline.MakeCircle(new Point2(100, 25), 5));
        part.Dwg.Add(Pline.MakeRectangle(30, 55, 50, 65));                  // a 20 x 10 slot across the bend
        part.DoSwitchTo3D();                                                // key 3: PartEditor.ShowModel
        part.Model.Flexes.Single().Radius = 3;                              // E3FlexGlob's Radius row drops the flat
        Assert.True(part.Dwg != null || part.DoUnfold());                   // key 2: PartEditor.ShowDrawing
        // dw = (π/2)(3 + 0.8) - W = π/2 ≈ 1.571, so a 16 tall hole across the bend becomes 17.6
        // after rounding.
        double dw = BendRule.Allowance(Math.PI / 2, 3, T, K) - W;           // the zone's part of each hole grows with the zone
        // Bounds narrower than 200 leave out the outer outline.
        var holes = part.Dwg.E2Plines.Select(a => a.Pline.Bound).Where(b => b.XMax - b.XMin < 200);
        Assert.Equal([(10, 10), (16, Math.Round(16 + dw, 1)), (20, Math.Round(10 + dw, 1))],
                     holes.Select(b => (Math.Round(b.XMax - b.XMin, 1), Math.Round(b.YMax - b.YMin, 1))).Order());
    }

    [Fact]
    public void Fold_FlangesRunningToTheCorners_KeepTheirLength()
    {
        // a 300 x 200 tray from a cross-shaped blank, its four 40 mm flanges running to the corners
        var dwg = new Drawing2();
        dwg.Add(new Pline([new(0, -40), new(300, -40), new(300, 0), new(340, 0), new(340, 200), new(300, 200), new(300, 240), new(0, 240),
                           new(0, 200), new(-40, 200), new(-40, 0), new(0, 0)]).Close());
        Point2[] c = [new(0, 0), new(300, 0), new(300, 200), new(0, 200)];
        for (int i = 0; i < 4; i++) dwg.Entities.Add(new E2Bendline([c[i], c[(i + 1) % 4]], Math.PI / 2, T, R) { KFactor = K });
        var part = new Part { Dwg = dwg, Thickness = T };
        Assert.True(part.DoFoldTo3D());                                     // key 3
        // Skip(1) leaves out the base. Each flange's longer side is its full run to the corners.
        var flanges = part.Model.Planes.Skip(1).Select(a => a.TrueShape[0].Bound).Select(b => Math.Round(Math.Max(b.XMax - b.XMin, b.YMax - b.YMin), 6));
        Assert.Equal([300.0, 200, 300, 200], flanges);
        part.Dwg = null;
        Assert.True(part.DoUnfold());                                       // key 2 on the model
        // 300 · 200 + 2 · 300 · 40 + 2 · 200 · 40 = 100000.
        Assert.Equal(100000, Assert.Single(part.Dwg.E2Plines).Pline.Area, 3);
    }

    [Fact]
    public void Slab_OfAClockwiseOutlineWithAHole_FacesOutward()
    {
        var outline = Pline.MakeRectangle(0, 0, 10, 10).Reverse();                  // drawn clockwise
        var hole = Pline.MakeRectangle(3, 3, 5, 5);                                 // drawn counter-clockwise
        var m = MeshMaker.MakeSlab([outline, hole], T, Matrix3.Identity);
        // The sum of a · ((b - a) × (c - a)) / 6 over the triangles is the enclosed volume only
        // when every face points outward.
        double volume = 0;                                                          // signed: only outward faces all round give the true one
        for (int i = 0; i < m.Tris.Count; i += 3)
        {   Point3 a = m.Pts[m.Tris[i]], b = m.Pts[m.Tris[i + 1]], c = m.Pts[m.Tris[i + 2]];
            volume += ((Vector3)a).Dot((b - a) * (c - a)) / 6;
        }
        // (100 - 4) · T = 192.
        Assert.Equal(96 * T, volume, 6);
    }

    [Fact]
    public void CylinderPatch_IsMeshedOverItsOwnAngles_OnEitherSideOfTheSeam()
    {
        // a 60° patch of a cylinder r=10, h=20, trimmed by one polyline contour, about 180° and about 0°
        static Bound3 Patch(double mid)
        {
            // Seven angles 10° apart, from mid - 30° to mid + 30°.
            var angles = Enumerable.Range(-3, 7).Select(k => (mid + k * 10).D2R()).ToList();
            // The contour runs along the bottom edge, back along the top, and closes on its first
            // point.
            var pts = angles.Select(a => new Point3(10 * Math.Cos(a), 10 * Math.Sin(a), 0))
                            .Concat(angles.AsEnumerable().Reverse().Select(a => new Point3(10 * Math.Cos(a), 10 * Math.Sin(a), 20))).ToList();
            pts.Add(pts[0]);
            var cyl = new Cylinder(new CoordSystem(Point3.Zero), 10, 20);
            // A clamped degree-1 knot vector for n points: 0, then 0..n-1, then n-1.
            cyl.Trims.Add(new Contour3([new NurbCurve3(pts, null, 1, [0, .. Enumerable.Range(0, pts.Count), pts.Count - 1])]));
            return new Bound3(cyl.Mesh3.Pts);
        }
        // About 180° the mesh spans only x from -10 to 10·cos 150° = -8.66. It does not wrap
        // across the seam.
        Assert.Equal((-10, -8.66), (Math.Round(Patch(180).XMin, 2), Math.Round(Patch(180).XMax, 2)));
        Assert.Equal((8.66, 10), (Math.Round(Patch(0).XMin, 2), Math.Round(Patch(0).XMax, 2)));
    }
}
