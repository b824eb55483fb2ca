/*
 * Tests the drawing model: the entity list's change events and ownership, layers and their effect
 * on bounds, block inserts, transforms, bendline value relations, DXF reading and layer-use
 * mapping, part save/load, materials, and undo through a part editor. Each test builds its own
 * Drawing2 or Part. The two tests that change static state, FX.IO.LayerUses and the undo site,
 * restore it in finally blocks. Both DXF tests read the shared Dxf constant.
 */
namespace Flux.Tests;

public class DrawingTests
{
    static Pline Line(double x0, double y0, double x1, double y1) => Pline.MakeLine(new Point2(x0, y0), new Point2(x1, y1));

    [Fact]
    public void EntityList_ReportsChanges_AndPlacesEntities()
    {
        var dwg = new Drawing2();
        var log = new List<string>();
        // The handler reads the entity at e.Index, so Changed must fire after an add and while a
        // removed entity is still in the list, as the "Remove1:E2Point" entry shows.
        dwg.Entities.Changed += (s, e) => log.Add($"{e.Action}{e.Index}:{dwg.Entities[e.Index].GetType().Name}");
        // Add returns false for an open line, yet still puts an E2Pline at index 0.
        Assert.False(dwg.Add(Line(0, 0, 10, 0)));             // an open line: the chain goes on
        var pt = new E2Point(new Point2(5, 5));
        dwg.Entities.Add(pt);
        // Adding sets the entity's drawing and gives it the current layer.
        Assert.Same(dwg, pt.Dwg);
        Assert.Same(dwg.CurrentLayer, pt.Layer);
        var txt = new E2Text("AB", new Point2(0, 0), 6, "Std");
        // Replace reports a remove and then an add at the same index, and clears the old entity's
        // Dwg.
        dwg.Replace(pt, txt);
        Assert.Equal(1, dwg.Entities.IndexOf(txt));
        Assert.Null(pt.Dwg);
        dwg.Entities.RemoveAt(0);
        Assert.Equal(["Add0:E2Pline", "Add1:E2Point", "Remove1:E2Point", "Add1:E2Text", "Remove0:E2Pline"], log);
    }

    [Fact]
    public void Layers_DecideBound()
    {
        var dwg = new Drawing2();
        var cons = dwg.GetStdLayer(Layer2.EUse.Construction, "cons");
        // A drawing holds one construction layer: asking again under another name returns the same
        // one.
        Assert.Same(cons, dwg.GetStdLayer(Layer2.EUse.Construction, "other"));
        Assert.Same(dwg.GetLayer("cut"), dwg.GetLayer("cut"));
        dwg.Entities.Add(new E2Pline(Pline.MakeRectangle(0, 0, 10, 5)));
        dwg.Entities.Add(new E2Pline(Line(-50, 0, 100, 0)) { Layer = cons });
        // Bound leaves out the construction-layer line, giving the rectangle's 10; FullBound takes
        // it in, giving 100.
        Assert.Equal(10, dwg.Bound.XMax, 9);
        Assert.Equal(100, dwg.FullBound.XMax, 9);
        Assert.True(dwg.MultipleLayersUsed);
    }

    [Fact]
    public void Insert_PlacesAndExplodesBlock()
    {
        var dwg = new Drawing2();
        var block = new Block2("B") { BasePt = new Point2(1, 0) };
        block.Entities.Add(new E2Pline(Line(1, 0, 3, 0)));
        dwg.Blocks.Add(block);
        // Taken from the base point (1,0), the line runs 0 to 2. Turned 90° and scaled 2, it runs
        // 4 straight up from (10,10), so YMax is 14.
        dwg.Entities.Add(new E2Insert(block, new Point2(10, 10)) { Angle = Math.PI / 2, XScale = 2, YScale = 2 });
        Assert.Equal(14, dwg.Bound.YMax, 9);
        ((E2Insert) dwg.Entities[0]).Explode();
        var pl = Assert.IsType<E2Pline>(Assert.Single(dwg.Entities)).Pline;
        Assert.Equal(10, pl.Bound.XMin, 9);
        Assert.Equal(14, pl.Bound.YMax, 9);
    }

    [Fact]
    public void XForm_MovesAndTurnsEntities()
    {
        var dwg = new Drawing2();
        dwg.Entities.Add(new E2Point(new Point2(1, 0)));
        dwg.Entities.Add(new E2Text("I", new Point2(0, 0), 6, "Std"));
        // The product applies the rotation first and then the translation: (1,0) turns to (0,1)
        // and moves to (5,1).
        dwg.XForm(Matrix2.Rotation(Math.PI / 2) * Matrix2.Translation(5, 0));
        var p = ((E2Point) dwg.Entities[0]).Pt;
        Assert.Equal(5, p.X, 9);
        Assert.Equal(1, p.Y, 9);
        var t = (E2Text) dwg.Entities[1];
        Assert.Equal(Math.PI / 2, t.Angle, 9);
        // Text of height 6 turned 90° extends toward -X, so from x = 5 it reaches x = -1.
        Assert.Equal(-6, t.Bound.XMin - 5, 6);
    }

    [Fact]
    public void Bendline_KeepsValuesConsistent()
    {
        // Thickness 1, radius 2 and K 0.4 give a flat width of π/2 × (2 + 0.4 × 1) = π/2 × 2.4.
        var b = new E2Bendline([new Point2(0, 0), new Point2(0, 100)], Math.PI / 2, 1, 2) { KFactor = 0.4 };
        Assert.Equal(Math.PI / 2 * 2.4, b.FlatWidth, 9);
        // The deduction is twice the setback (2 + 1) × tan(π/4) = 3, so 6 less the flat width.
        Assert.Equal(6 - Math.PI / 2 * 2.4, b.Deduction, 9);
        b.Deduction = 2;
        // The bendline keeps deduction and flat width in step: a deduction of 2 leaves 6 - 2 = 4.
        Assert.Equal(4, b.FlatWidth, 9);
        b.FlatWidth = Math.PI / 2 * 2.5;
        // Setting the flat width solves for K: 2 + K × 1 = 2.5 gives 0.5.
        Assert.Equal(0.5, b.KFactor, 9);
        b.InteriorAngle = Math.PI / 3;
        // An interior angle of π/3 gives a bend angle of π - π/3.
        Assert.Equal(2 * Math.PI / 3, b.Angle, 9);
        Assert.Equal(3 * Math.Tan(Math.PI / 4), BendRule.Setback(Math.PI / 2, 2, 1), 9);
        Assert.Equal(3, BendRule.Setback(2.5, 2, 1), 9);
    }

    /// <summary>
    /// A small DXF: layer CUT and layer OFF (a negative colour, which DXF reads as off), block BK
    /// holding a unit line, and five entities.
    /// </summary>
    const string Dxf = "0\nSECTION\n2\nTABLES\n0\nLAYER\n2\nCUT\n62\n1\n0\nLAYER\n2\nOFF\n62\n-3\n0\nENDSEC\n"
        + "0\nSECTION\n2\nBLOCKS\n0\nBLOCK\n2\nBK\n10\n0\n20\n0\n0\nLINE\n8\n0\n10\n0\n20\n0\n11\n1\n21\n0\n0\nENDBLK\n0\nENDSEC\n"
        + "0\nSECTION\n2\nENTITIES\n0\nLWPOLYLINE\n8\nCUT\n70\n0\n10\n0\n20\n0\n42\n1\n10\n10\n20\n0\n"
        + "0\nCIRCLE\n8\nOFF\n10\n5\n20\n5\n40\n2\n0\nTEXT\n8\nCUT\n10\n1\n20\n2\n40\n3\n1\nHI\n"
        + "0\nPOINT\n8\nCUT\n62\n5\n10\n7\n20\n8\n0\nINSERT\n8\nCUT\n2\nBK\n10\n20\n20\n0\n41\n3\n0\nENDSEC\n0\nEOF\n";

    [Fact]
    public void DXFReader_ReadsEntitiesLayersBlocks()
    {
        var dwg = new DXFReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(Dxf)), null).Load();
        Assert.False(dwg.GetLayer("OFF").Visible);
        Assert.Equal(5, dwg.Entities.Count);
        // A bulge of 1 between (0,0) and (10,0) is a counter-clockwise half circle centred at
        // (5,0).
        var arc = ((E2Pline) dwg.Entities[0]).Pline.Segs.Single();
        Assert.True(arc.IsCurved && arc.IsCCW);
        Assert.Equal(5, arc.Center.X, 9);
        Assert.Equal(0, arc.Center.Y, 9);
        Assert.Equal("CUT", dwg.Entities[0].Layer.Name);
        Assert.Equal("HI", ((E2Text) dwg.Entities[2]).Text);
        Assert.Equal(8, ((E2Point) dwg.Entities[3]).Pt.Y, 9);
        var ins = (E2Insert) dwg.Entities[4];
        Assert.Same(dwg.Blocks[0], ins.Block);
        // The insert at x = 20 with X scale 3 stretches the block's unit line to 20..23.
        Assert.Equal(23, ins.Bound.XMax, 9);
    }

    [Fact]
    public void Part_SaveLoad_RoundTrip()
    {
        var part = new Part { Dwg = new Drawing2(), Thickness = 2 };
        part.MatlName = "Aluminium";
        part.Info.Attachments = [new Attachment { File = "a.txt", Data = [1, 2], ExportNC = true }];
        var dwg = part.Dwg;
        var pl = Pline.MakeArc(new Point2(10, 0), new Point2(0, 0), new Point2(0, 10), true);
        dwg.Entities.Add(new E2Pline(pl) { Layer = dwg.GetLayer("L1") });
        dwg.Entities.Add(new E2Bendline([new Point2(0, 0), new Point2(0, 5)], -1, 2, 3) { KFactor = 0.33 });
        dwg.Entities.Add(new E2Text("A|B", new Point2(1, 1), 5, "Std") { Alignment = ETextAlign.MC });
        dwg.Entities.Add(new E2Spline(new Spline2([new(0, 0), new(10, 5), new(20, 0)], false)));
        // Adding entities marks the part dirty; a successful save clears the flag.
        Assert.True(part.IsDirty);
        var file = Path.GetTempFileName();
        try
        {
            Assert.True(part.SaveFX(file));
            Assert.False(part.IsDirty);
            var back = Part.LoadFX(file, Part.EFXLoadFlags.Base);
            Assert.Equal(2, back.Thickness);
            Assert.Equal("Aluminium", back.MatlName);
            Assert.Equal([1, 2], back.Info.Attachments[0].Data);
            Assert.Equal("L1", back.Dwg.Entities[0].Layer.Name);
            Assert.Equal(pl.Bound.YMax, ((E2Pline) back.Dwg.Entities[0]).Pline.Bound.YMax, 9);
            var b = (E2Bendline) back.Dwg.Entities[1];
            // The fourth E2Bendline argument comes back as Radius 3.
            Assert.Equal((-1, 3, 0.33), (b.Angle, b.Radius, b.KFactor));
            Assert.Equal("A|B", ((E2Text) back.Dwg.Entities[2]).Text);
            Assert.Equal(new Point2(10, 5), ((E2Spline) back.Dwg.Entities[3]).Spline.Ctrl[1]);
            // Loading makes the loaded part the owner of its drawing.
            Assert.Same(back, back.Dwg.Owner);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void Material_KFactorAndNames()
    {
        var steel = Material.Find("st37", false);
        Assert.Equal("Steel", steel.Name);
        // (1, 1) gives 0.325, while (1, 100) falls back to the material's own KFactor.
        Assert.Equal(0.325, steel.GetKFactor(1, 1), 9);
        Assert.Equal(steel.KFactor, steel.GetKFactor(1, 100), 9);
        Material.UserMapped(steel, "MyGrade");
        // The user name resolves to the same material even in other letter case.
        Assert.Same(steel, Material.Find("mygrade", false));
    }

    [Fact]
    public void DXFReader_GivesLayersTheSavedUseOfTheirNameAndColour()
    {
        Drawing2 Read() => new DXFReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(Dxf)), null).Load();
        var plain = Read();
        Assert.Equal(Layer2.EUse.Normal, plain.GetLayer("CUT").Use);
        // LayerUses is static, so the old list is kept here and put back in finally.
        var old = FX.IO.LayerUses;
        // A rule needs both the name, which may use wildcards, and the colour: "cu*" with CUT's
        // colour makes CUT a construction layer.
        FX.IO.LayerUses = [new LayerUse { Name = "cu*", Color = plain.GetLayer("CUT").Color, Use = Layer2.EUse.Construction },
                           new LayerUse { Name = "OFF", Color = Color32.Black, Use = Layer2.EUse.Ignore }];
        try
        {
            var dwg = Read();
            Assert.Equal(Layer2.EUse.Construction, dwg.GetLayer("CUT").Use);
            Assert.Equal(Layer2.EUse.Normal, dwg.GetLayer("OFF").Use);             // the same name in another colour
            // LayersDlg saves "CUT_255_0_0" as "CUT" but "CUT_HELP" under its own name
            FX.IO.LayerUses = [new LayerUse { Name = "CUT", Color = plain.GetLayer("CUT").Color, Use = Layer2.EUse.Construction }];
            dwg = new DXFReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(
                "0\nSECTION\n2\nTABLES\n0\nLAYER\n2\nCUT_255_0_0\n62\n1\n0\nLAYER\n2\nCUT_HELP\n62\n1\n0\nENDSEC\n0\nEOF\n")), null).Load();
            Assert.Equal(Layer2.EUse.Construction, dwg.GetLayer("CUT_255_0_0").Use);
            // CUT_HELP does not match the CUT rule, so it stays Normal.
            Assert.Equal(Layer2.EUse.Normal, dwg.GetLayer("CUT_HELP").Use);
        }
        finally { FX.IO.LayerUses = old; }
    }

    /// <summary>A view that shows the part's drawing when refreshed, as DwgAgent.Refresh does.</summary>
    class ViewSpy(PartEditor editor) : PartEditAgent(editor)
    {
        public Drawing2 Shown;
        /// <summary>
        /// Shown stays null until the editor refreshes this view.
        /// </summary>
        public override void Refresh(AgentState state) => Shown = mPart.Dwg;
    }

    [Fact]
    public void Undo_ShowsTheRestoredDrawingInTheDrawingView()
    {
        const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var part = new Part { Dwg = new Drawing2(), Thickness = 2 };
        part.Dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        var editor = new PartEditor(part);
        Assert.Equal(EPartView.Drawing, editor.Skin);
        var agent = new ViewSpy(editor);                                    // the drawing view (DwgAgent needs WPF)
        // The spy goes into the editor's private agent field so that the editor's refreshes reach
        // it.
        typeof(PartEditor).GetField("mAgent", Any).SetValue(editor, agent);
        // Undo works through a static site, so it is released and the UI scene cleared in finally.
        Undo.Site = editor;
        try
        {
            part.Dwg.Add(Pline.MakeCircle(new Point2(30, 25), 10));
            Undo.Mark("hole");
            // Reverting removes the circle added before the mark, leaving only the rectangle.
            Assert.True(Undo.Revert());
            Assert.Single(part.Dwg.Entities);
            Assert.Same(part.Dwg, agent.Shown);                                // DwgAgent.Refresh takes the part's drawing
        }
        finally { Undo.Dispose(editor); Lux.UIScene = null; }
    }
}
