/*
 * Tests of drawing and part operations: an oriented bounding box for a turned rectangle and a
 * circle, turning one drawing segment into a bend line, folding a part with two bend lines and
 * moving it to a press brake, and a drawing builder's layer assignment. Each test builds its own
 * drawing or builder, so no state passes between them.
 */
namespace Flux.Tests;

/// <summary>The model operations behind the drawing and 3D entity panels.</summary>
public class PanelModelTests
{
    [Fact]
    public void OBB_IsTheSmallestBoxWhateverTheTurn()
    {
        // a 100 x 40 rectangle turned 30°: the box follows the turn, not the axes
        var pl = Pline.MakeRectangle(0, 0, 100, 40).Rotate(Math.PI / 6);
        // The box size must stay 100 x 40 despite the turn, and the first box edge's slope must
        // match 30°; taking the sine of the difference lets a slope of 30° + 180° pass too.
        var obb = new OBBComputer(pl);
        Assert.Equal(100, obb.OBBSize.X, 6);
        Assert.Equal(40, obb.OBBSize.Y, 6);
        Assert.Equal(0, Math.Abs(Math.Sin(obb.OBB[0].Slope - Math.PI / 6)), 6);
        // arcs count with their bulge: a circle of radius 10 gives a box of about 20 x 20
        var c = new OBBComputer(Pline.MakeCircle(new Point2(5, 5), 10)).OBBSize;
        Assert.Equal(20, c.X, 1);
        Assert.Equal(20, c.Y, 1);
    }

    [Fact]
    public void ToBendLine_BySegmentIndex_SplitsThatSegmentOff()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        var ep = dwg.E2Plines.Single();
        // Picks the top edge, the only segment with both ends at y = 50, and n is its index in
        // Segs.
        int n = ep.Pline.Segs.ToList().FindIndex(a => a.A.Y == 50 && a.B.Y == 50);
        // The bend line must be that 100-long top edge at y = 50, and the outline left in the
        // drawing must now be open with a Count of 3.
        var bend = dwg.ToBendLine(ep, n);
        Assert.Equal(50, bend.Pts[0].Y, 9);
        Assert.Equal(100, bend.Pts[0].DistTo(bend.Pts[^1]), 9);
        var rest = dwg.E2Plines.Single().Pline;
        Assert.True(rest.IsOpen);
        Assert.Equal(3, rest.Count);
    }

    [Fact]
    public void BendOp_Flexes_AreTheBendsFoldedFromItsLines()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 120));
        // Two bend lines cross the 200-wide sheet at y = 30 and y = 90 and fold in opposite
        // directions.
        dwg.Entities.Add(new E2Bendline([new(0, 30), new(200, 30)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
        dwg.Entities.Add(new E2Bendline([new(0, 90), new(200, 90)], -Math.PI / 2, 2, 2) { KFactor = 0.4 });
        var part = new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" };
        // The fold must succeed before DoSwitchToBending, which here must return OK.
        Assert.True(part.DoFoldTo3D());
        // The brake has a 1000 table length and one punch and one die, each parsed from one text
        // line.
        var brake = new BendMachine { SHDict = new() { [SH.TableLength] = 1000f }, Inventory = BToolLibrary.Parse(
            ["punch P88 height=120 angle=88 radius=1 width=26 maxload=1000 pieces=100x2", "die V12 height=60 angle=88 v=12 radius=1.5 maxload=800 pieces=100x2"]) };
        Assert.Equal(EResult.OK, part.DoSwitchToBending(EDoFlags.None, brake));
        var ops = part.BendTech.Ops;
        Assert.Equal(2, ops.Count);
        foreach (var op in ops)
            Assert.Equal(op.Lines[0].UID, Assert.Single(op.Flexes).BendlineUID);
        Assert.NotEqual(ops[0].Flexes.Single(), ops[1].Flexes.Single());
    }

    [Fact]
    public void DwgBuilder_PutsEachLineTypeOnItsOwnLayer()
    {
        var b = new DwgBuilder();
        b.Add(Pline.MakeLine(Point2.Zero, new Point2(10, 0)));
        b.Add(Pline.MakeLine(Point2.Zero, new Point2(0, 10)), Color32.Blue, ELType.Dashed);
        b.Add(new Pline());
        b.AddCircle(Point2.Zero, 5, Color32.Blue);
        // Four adds give three E2Pline entities.
        var ents = b.Dwg.Entities.OfType<E2Pline>().ToList();
        Assert.Equal(3, ents.Count);
        // Only the dashed line gets a layer of its own; ents[2] keeps the current layer although
        // its draw color is blue, so a color alone makes no new layer.
        Assert.Equal(ELType.Dashed, ents[1].Layer.LineType);
        Assert.Same(b.Dwg.CurrentLayer, ents[0].Layer);
        Assert.Same(b.Dwg.CurrentLayer, ents[2].Layer);
        Assert.Equal(Color32.Blue, ents[2].DrawColor);
    }
}
