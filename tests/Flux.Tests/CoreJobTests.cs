/*
 * Tests the core's internal drawing tools and property panels by reflection, without starting WPF.
 * New builds instances by type name from the assembly that holds Part, and Call and SetField reach
 * methods and fields of any visibility. Tool builds a tool without running its constructor and
 * fills in the fields the tests rely on, and Type replays values typed into the mode bar before a
 * test calls the tool's commit method. The tests then check the drawing, the bend line or the part
 * that the tool or panel changed. Several tests set static state (BHub selection, Lux.UIScene,
 * FX.Env) and restore it in finally blocks or through PropMemo, because that state outlives each
 * test.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Flux.Tests;

/// <summary>Jobs of the core through the first-commit code, where it runs without WPF
/// (the tools and panels are internal: they are reached by name).</summary>
public class CoreJobTests
{
    /// <summary>
    /// Internal types are looked up in this assembly as "Flux." plus a short name, so renaming a
    /// namespace or class breaks the lookup by name.
    /// </summary>
    static readonly Assembly Flux = typeof(Part).Assembly;
    /// <summary>
    /// Covers instance members of any visibility but not static ones, so New, Call and SetField
    /// never reach static constructors, methods or fields.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// With throwOnError true, a wrong name throws at once instead of passing a null type on. The
    /// binder then picks the non-public or public constructor that fits args.
    /// </summary>
    internal static object New(string name, params object[] args) => Activator.CreateInstance(Flux.GetType("Flux." + name, true), Any, null, args, null);

    /// <summary>
    /// Matches a method by the exact runtime type of each argument, not by assignability. An int 0
    /// does not match a double parameter, and a null argument fails in a.GetType(). The search runs
    /// from the object's own type down through its base types, so a derived declaration is found
    /// first, and DeclaredOnly keeps each type from listing inherited methods again.
    /// </summary>
    internal static object Call(object o, string name, params object[] args)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            foreach (var m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                if (m.Name == name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args.Select(a => a.GetType())))
                    return m.Invoke(o, args);
        // Reached once t has gone past object with no match.
        throw new MissingMethodException(name);
    }

    /// <summary>
    /// Walks the base types until one declares the field. If none does, t becomes null and the next
    /// GetField call throws.
    /// </summary>
    internal static void SetField(object o, string name, object value)
    {
        var t = o.GetType();
        while (t.GetField(name, Any) == null) t = t.BaseType;
        t.GetField(name, Any).SetValue(o, value);
    }

    internal static List<GElement> Panel(Glob glob)
    {
        var set = new List<GElement>();
        // The list becomes TempSet and is also the collection GetUI fills, so the caller gets
        // exactly the elements the panel built.
        glob.GetUI(glob.TempSet = set);
        return set;
    }

    // ---- Drawing tools: typed values, then the commit (Enter) ----

    /// <summary>A tool as DwgAgent.SetMode makes it. Its constructor cannot run here (Widget sets Phase, whose
    /// setter reaches the ModeBar window), so the test sets what Widget/DwgWidget's constructors set.</summary>
    internal static object Tool(string name, Drawing2 dwg, int phases, int boxes)
    {
        // Runs no constructor, so every field starts at zero or null until the lines below set it.
        var w = RuntimeHelpers.GetUninitializedObject(Flux.GetType("Flux." + name, true));
        SetField(w, "Dwg", dwg);
        SetField(w, "Snap", New("DwgSnap", dwg));
        SetField(w, "CPhases", phases);
        // Arg and IType get one slot per input box. IType's entries keep the enum's default value.
        SetField(w, "Arg", new double[boxes]);
        SetField(w, "IType", Array.CreateInstance(Flux.GetType("Flux.EWidgetInput", true), boxes));
        return w;
    }

    /// <summary>What the mode bar does when a value is typed into box n (Widget.PanelTypedIn).</summary>
    internal static void Type(object tool, params double[] values)
    {
        // Arg is read as a public field, so this needs no BindingFlags.
        var arg = (double[])tool.GetType().GetField("Arg").GetValue(tool);
        for (int n = 0; n < values.Length; n++)
        {
            // Arg is written before TypedIn runs, so TypedIn reads the new value, as when the mode
            // bar fills the box first. Call passes (int, double), which must match TypedIn's
            // parameters exactly.
            arg[n] = values[n];
            Call(tool, "TypedIn", n, values[n]);
        }
    }

    [Fact]
    public void Tools_TypedValuesAddTheirEntity_DegenerateOnesAreDropped()
    {
        var dwg = new Drawing2();
        var rect = Tool("RectMaker", dwg, 2, 4);
        // Corners (1,2) and (1+30, 2+20) = (31,22) give a closed rectangle of area 30 × 20 = 600.
        Type(rect, 1, 2, 30, 20);                   // X, Y, width, height
        Call(rect, "RunCompleted");
        var pl = dwg.E2Plines.Single().Pline;
        Assert.True(pl.IsClosed);
        Assert.Equal(600, pl.Area, 9);
        Assert.Equal(new Bound2(new Point2(1, 2), new Point2(31, 22)).ToString(), pl.Bound.ToString());

        rect = Tool("RectMaker", dwg, 2, 4);
        Type(rect, 5, 5, 30, 0);                    // no height: nothing to add
        Call(rect, "RunCompleted");
        // The zero-height rectangle adds nothing, so only the first rectangle is there.
        Assert.Single(dwg.Entities);

        var point = Tool("PointMaker", dwg, 1, 2);
        Type(point, -4, 7);
        Call(point, "RunCompleted");
        Assert.Equal(2, dwg.Entities.Count);
        Assert.Equal(-4, dwg.Bound.XMin, 9);
    }

    [Fact]
    public void LineTool_ALineStartingWhereTheLastEnds_IsAnEntityOfItsOwn()
    {
        var dwg = new Drawing2();
        // Both lines get a height argument of 0. The first runs (0,0) to (50,0), and the second
        // starts at (50,0) and runs up 40, so the perimeters are 50 and 40 and the two are not
        // joined.
        foreach (var (x, vec) in new[] { (0.0, new Vector2(50, 0)), (50.0, new Vector2(0, 40)) })
        {   var line = Tool("LineMaker", dwg, 2, 6);
            SetField(line, "Arg", new[] { x, 0, 50, 0, 0, 0 });
            SetField(line, "mVec", vec);            // what typing dX, dY leaves (its TypedIn shows them on the mode bar)
            Call(line, "RunCompleted");
        }
        Assert.Equal([50.0, 40.0], dwg.E2Plines.Select(e => e.Pline.Perimeter));
    }

    // ---- Panels: the values a panel reads and writes into the model ----

    static E2Bendline Bend(double y, double angle) => new([new(0, y), new(200, y)], angle, 2, 2) { KFactor = 0.4 };

    [Fact]
    public void BendlinePanel_ShowsTheChosenAngleAndWritesItBack()
    {
        var bend = Bend(30, Math.PI / 3);
        var angle = Panel((Glob)New("E2BendlineGlob", bend)).Single(e => e.Tag == EGTag.BendAngle);
        using (new PropMemo(FX.Env, nameof(FX.Env.UseExteriorAngle), false))
        {
            // Interior angle = π − π/3 = 2π/3. Writing 1.0 in interior mode stores π − 1 as the
            // bend's angle.
            Assert.Equal(2 * Math.PI / 3, (double)angle.Value, 9);    // interior angle shown
            angle.Value = 1.0;
            Assert.Equal(Math.PI - 1, bend.Angle, 9);
        }
        using (new PropMemo(FX.Env, nameof(FX.Env.UseExteriorAngle), true))
        {
            angle.Value = 0.5;
            Assert.Equal(0.5, bend.Angle, 9);
        }
        // A fresh panel is built for the K-factor. Changing K from 0.4 to 0.3 must change the bend
        // deduction that depends on it.
        var k = Panel((Glob)New("E2BendlineGlob", bend)).Single(e => e.Tag == EGTag.KFactor);
        double deduction = bend.Deduction;
        k.Value = 0.3;
        Assert.Equal(0.3, bend.KFactor, 9);
        Assert.NotEqual(deduction, bend.Deduction, 6);
    }

    [Fact]
    public void BendlinePanel_BendProcessesExcludeEachOther()
    {
        var bend = Bend(30, Math.PI / 2);
        var proc = Panel((Glob)New("E2BendlineGlob", bend)).Single(e => e.Tag == EGTag.BendProcess);
        // Values 0, 1 and 2 stand for no process, pre-bent and post-bent. Choosing one clears the
        // other.
        Assert.Equal(0, proc.Value);
        proc.Value = 1;
        Assert.True(bend.IsPreBent);
        proc.Value = 2;
        Assert.False(bend.IsPreBent);
        Assert.True(bend.IsPostBent);
        Assert.Equal(2, proc.Value);
    }

    [Fact]
    public void DrawingPanel_ScalesTheDrawingOnOk_RefusesAbsurdFactors()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 120));
        var set = Panel((Glob)New("DrawingGlob", dwg));
        var factor = set.Single(e => e.Tag == EGTag.ScaleFactor);
        var ok = set.OfType<GEndExpander>().Single();
        // 0.0001 is refused, so XMax stays 200. Then 2.0 doubles (200,120) to (400,240). The
        // factor goes back to 1.0 at the end.
        factor.Value = 0.0001;
        ok.Action();
        Assert.Equal(200, dwg.Bound.XMax, 9);
        factor.Value = 2.0;
        ok.Action();
        Assert.Equal(400, dwg.Bound.XMax, 9);
        Assert.Equal(240, dwg.Bound.YMax, 9);
        factor.Value = 1.0;
    }

    // ---- Ganged panel for several selected objects ----

    [Fact]
    public void GangedPanel_ShowsTheSharedValues_AndWhichOnesDiffer()
    {
        // Angles π/2 and −π/3 differ, so the angle shows as varying. Both radii start at 2, so the
        // radius does not vary until the second bend's radius changes, and the check reads the
        // live state.
        var up = Bend(30, Math.PI / 2);
        var down = Bend(90, -Math.PI / 3);
        var set = new List<GElement>();
        new GangedGlob([(Glob)New("E2BendlineGlob", up), (Glob)New("E2BendlineGlob", down)]).GetUI(set);
        // selection helpers have no gang form and stay out
        Assert.Equal([EGTag.BendAngle, EGTag.BendRadius, EGTag.KFactor, EGTag.BendProcess, EGTag.Sequencing], set.Select(e => e.Tag));
        Assert.True(set.Single(e => e.Tag == EGTag.BendAngle).Varying);
        var radius = set.Single(e => e.Tag == EGTag.BendRadius);
        Assert.False(radius.Varying);
        Assert.Equal(2.0, radius.Value);
        down.Radius = 3;
        Assert.True(radius.Varying);
    }

    // ---- Selection and the tools that act on it ----

    [Fact]
    public void SelectAll_ThenDwgPicksDragMovesTheSelectedEntities()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 10, 10));
        dwg.Add(Pline.MakeRectangle(20, 0, 30, 5));
        // Sets the selection directly, as the command would.
        BHub.Selection = dwg.VisibleEntities.ToArray();                 // DwgAgent.HandleEditCmd(SelectAll)
        var pick = Tool("DwgPick", dwg, 1, 2);
        // Modify uses the group model and the partial-selection map. Leaving them null here would
        // stop it before it moves anything.
        SetField(pick, "mGroupVM", new GroupVModel((string)null, new List<Entity2VM>()));
        SetField(pick, "mPartialSel", new Dictionary<Entity2, Entity2>());
        // The rectangles span [0,0 .. 30,10]. Moving them by (5,2) gives [5,2 .. 35,12].
        SetField(pick, "mVec", new Vector2(5, 2));                       // what its Drag set
        try
        {
            Call(pick, "Modify");                                        // its LeftUp
            Assert.Equal("[5, 2 .. 35, 12]", dwg.FullBound.ToString());
            Assert.Equal(dwg.Entities, ((List<object>)BHub.Selection).Cast<Entity2>());
            Assert.All(dwg.Entities, e => Assert.True(e.IsSelected));
            BHub.ClearSelection();
            Assert.All(dwg.Entities, e => Assert.False(e.IsSelected));
        }
        finally { BHub.ClearSelection(); BHub.ClickOnEmptySpace = null; }
    }

    [Fact]
    public void DwgPicksGripStretch_LeavesOneNodeAtEachCorner_SoTheNextStretchThereHoldsTheRest()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        dwg.Add(Pline.MakeLine(200, 0, 300, 0), true);                  // the Lines tool's run: an open L
        dwg.Add(Pline.MakeLine(300, 0, 300, 50), true);
        var pick = Tool("DwgPick", dwg, 1, 2);
        SetField(pick, "mGroupVM", new GroupVModel((string)null, new List<Entity2VM>()));
        // Builds the grips a 2 × 2 window around (x,y) would pick: nodes as points and segments
        // with both ends inside. Each grip maps to the pline it belongs to, then the stretch is
        // run and the last entity is read back.
        Pline Stretch(int ent, double x, double y, double dx, double dy)
        {
            var ep = (E2Pline)dwg.Entities[ent];                        // a window round (x,y): Entity2Selector's grips
            var box = new Bound2(x - 1, y - 1, x + 1, y + 1);
            SetField(pick, "mPartialSel", ep.Pline.Nodes.Where(box.Contains).Select(n => (Entity2)new E2Point(n))
                .Concat(ep.Pline.Segs.Where(s => box.Contains(s.A) && box.Contains(s.B)).Select(s => new E2Pline(s.ToPline())))
                .ToDictionary(e => e, _ => (Entity2)ep));
            SetField(pick, "mVec", new Vector2(dx, dy));                // the grip dragged (its Drag), then LeftUp
            Call(pick, "Modify");
            return ((E2Pline)dwg.Entities.Last()).Pline;
        }
        try
        {
            // The L's end at (300,50) is dragged to (320,70).
            var l = Stretch(1, 300, 50, 20, 20);
            Assert.Equal(2, l.Count);                                   // was 3: a zero-length third segment
            var rect = Stretch(0, 100, 50, 20, 20);
            Assert.Equal(4, rect.Nodes.Count());                        // was 5: (0,0) doubled, a zero-length closing segment
            Assert.Equal(7250, Stretch(1, 0, 0, -10, -10).Area, 6);     // was 3250: the (100,0) corner lost
        }
        finally { BHub.ClearSelection(); BHub.ClickOnEmptySpace = null; }
    }

    [Fact]
    public void Panels_BindStaticMembers_AndAGangedButtonHasNoValue()
    {
        var dwg = new Drawing2();
        var text = new E2Text("AB", new Point2(0, 0), 6, "Std");
        dwg.Entities.Add(text);
        var font = (GChoices)Panel((Glob)New("E2TextGlob", text)).Single(e => e.Tag == EGTag.Font);
        // The choices come from the static VectorFont.Names. Picking index 0 writes that name back
        // into the text.
        Assert.Equal(VectorFont.Names, font.Choices.Cast<string>());
        font.Value = 0;
        Assert.Equal(VectorFont.Names[0], text.Fontname);

        var extrude = Panel((Glob)New("E2ProfileGlob", new E2Profile(new Profile("Steel", 2)))).Single(e => e.Tag == EGTag.ExtrudeLength);
        Assert.Equal(400.0, extrude.Value);

        // Passes null for both arguments and expects null back.
        Assert.Null(BA.GetField(null, null));                           // a GButton's value (PanelMaker asks a gang of them)
    }

    [Fact]
    public void Snap_FindsEachQuadrantOfACircle_ItsStartToo()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        // Centre (30,25) with radius 10 puts the quadrants at (40,25), (30,35), (20,25) and
        // (30,15).
        dwg.Add(Pline.MakeCircle(new Point2(30, 25), 10));                 // starts at its 0° quadrant
        var snap = New("DwgSnap", dwg);
        foreach (var q in new[] { new Point2(40, 25), new Point2(30, 35), new Point2(20, 25), new Point2(30, 15) })
        {
            // The cursor is offset by (0.3,0.4), 0.5 away, inside the aperture of 2.0. Call needs
            // Compute to take (Point2, double) exactly.
            var at = (Point2)Call(snap, "Compute", q.Move(0.3, 0.4), 2.0);
            Assert.Equal("Quadrant", snap.GetType().GetProperty("Snap").GetValue(snap).ToString());
            Assert.True(at.EQ(q, 1e-9), $"{q}: {at}");
        }
    }

    [Fact]
    public void DrawingPanel_FillsTheOutlinesOfTheDrawingOnDisplay()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        var vm = DrawingVM.Make(dwg);
        // The fill state is read through the scene's view model. UIScene is static, so the finally
        // block clears it.
        Lux.UIScene = new Scene(vm, dwg.Bound);                              // as DwgAgent.Refresh shows the drawing
        try
        {
            var fill = Panel((Glob)New("DrawingGlob", dwg)).Single(e => e.Tag == EGTag.FillInterior);
            Assert.Equal(false, fill.Value);                                // the check box reads a bool (PanelMaker casts it)
            // Setting a fill colour on the view model is enough for the panel to report the fill
            // as on.
            vm.FillColor = Color32.Red;
            Assert.Equal(true, fill.Value);
        }
        finally { Lux.UIScene = null; }
    }

    [Fact]
    public void ComponentPanel_OkTeachesTheModel_AsThePartsSurfaceModel()
    {
        var model = new Model3();
        var part = new Part { Model = model };                              // a part opened from a 3D model
        var comp = new Component(model) { Name = part.Info.Name };          // E3SurfaceGlob's Teach
        var set = Panel((Glob)New("ComponentGlob", comp));
        // Naming the component does not yet give it a GUID. Only the OK button's action assigns
        // one.
        set.Single(e => e.Tag == EGTag.Name).Value = "Hinge";
        Assert.Equal(Guid.Empty, comp.GUID);                                // not taught while the dialog is open
        set.OfType<GButton>().Single(e => e.Tag == EGTag.OK).Action();
        Assert.NotEqual(Guid.Empty, comp.GUID);
        // Copying the component into the part makes the model its surface model and carries the
        // name and the category. This also opens the surface and trim views to the part editor.
        comp.CopyTo(part);
        Assert.Same(model, part.SurfaceModel);
        Assert.Equal("Hinge", part.Info.Name);
        Assert.Equal(Model3.ECategory.Component, model.Category);
        var skins = new PartEditor(part).PossibleSkins;
        Assert.Contains(EPartView.Surface, skins);
        Assert.Contains(EPartView.TrimModel, skins);
        Assert.Contains(EPartView.Trim, skins);
    }
}
