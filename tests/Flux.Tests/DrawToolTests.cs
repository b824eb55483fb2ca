using Geo;
using ixtador.Static;

namespace Flux.Tests;

/// <summary>What the drawing tools add to or change in a drawing, through the model operations they rest on.</summary>
public class DrawToolTests
{
    static Pline Square(double s = 10) => Pline.MakeRectangle(0, 0, s, s);

    static void Near(double exp, double act, double eps = 1e-6) => Assert.True(Math.Abs(exp - act) < eps, $"expected {exp}, got {act}");

    [Fact]
    public void FilletAndChamferReplaceTheCornerNearTheClick()
    {
        // Fillet r=1 at corner (10,0): the arc from (9,0) to (10,1) about (9,1) replaces the corner.
        var fillet = Square().Detoured(Pline.MakeArc(new Point2(9, 0), new Point2(9, 1), new Point2(10, 1), true), new Point2(10, 0));
        Assert.True(fillet.IsClosed);
        // The corner loses the unit square less its quarter circle: 100 − (1 − π/4) ≈ 99.21.
        Near(100 - (1 - Math.PI / 4), fillet.Area, 1e-3);
        Assert.Contains(fillet.Segs, s => s.IsCurved);
        // Chamfer 2 x 2 at the same corner.
        var chamfer = Square().Detoured(Pline.MakeLine(new Point2(8, 0), new Point2(10, 2)), new Point2(10, 0));
        // The 2 × 2 chamfer cuts off a triangle of area 2, and the 4 sides become 5.
        Near(98, chamfer.Area);
        Assert.Equal(5, chamfer.Count);
        // A detour whose ends are off the outline is refused.
        Assert.Null(Square().Detoured(Pline.MakeLine(new Point2(8, 1), new Point2(10, 2)), new Point2(10, 0)));
    }

    [Fact]
    public void OffsetMovesTheOutlineSidewaysAndRoundsOpenCorners()
    {
        var sq = Square();
        // Which sign moves outward depends on the winding, so it is taken from the signed area.
        bool ccw = sq.SignedArea > 0;
        var outer = sq.Offset(ccw ? -1 : 1).Single();
        var inner = sq.Offset(ccw ? 1 : -1).Single();
        Near(12, outer.Bound.XMax - outer.Bound.XMin, 1e-6);
        // 100 + 4 sides × 10 × 1 + four quarter circles of radius 1 (π).
        Near(100 + 40 + Math.PI, outer.Area, 1e-2);               // sides pushed out, corners rounded r=1
        // Inward the square shrinks to 8 × 8 with sharp corners.
        Near(64, inner.Area, 1e-6);                               // corners that close are trimmed
    }

    [Fact]
    public void OffsetTool_JoinsArcsWhereTheyMeetNearTheirCorner()
    {
        // two clockwise arcs r=5 about (0,-3) and (0,3) meeting at (4,0); moved 1 inward their circles cross at (+-sqrt7, 0)
        var first = new Segment(new Point2(-4, 0), new Point2(0, -3), new Point2(4, 0), false).Offset(-1);
        // Each offset circle has radius 5 − 1 = 4, and they cross where x² + 3² = 4², at x = √7.
        var second = new Segment(new Point2(4, 0), new Point2(0, 3), new Point2(0, -2), false).Offset(-1);
        var tool = CoreJobTests.Tool("Offset", new Drawing2(), 2, 1);               // its MakeOffset (Shift is read from WPF) joins them so:
        var pl = new Pline().Add(first);
        CoreJobTests.Call(tool, "ExtendAndAddSegment", pl, second, first);
        pl.Add(second.B);
        Assert.True(pl.Segs.First().B.EQ(new Point2(Math.Sqrt(7), 0), 1e-6), pl.Segs.First().B.ToString());
        Assert.Equal([4.0, 4.0], pl.Segs.Select(a => Math.Round(a.Radius, 6)));
    }

    [Fact]
    public void Keyhole_WithASlotShorterThanTheCircle_IsTheCircleCutAtTheSlot()
    {
        // slot 4 wide and 5 long below the centre of a 20 circle: it ends inside the circle, at its chord
        var pl = ShapeMaker.Make(ShapeId.XinJian34, [5, 4, 1, 0, 20]);
        Assert.True(pl.IsClosed);
        // The cut cap has a chord 4 wide, with half angle θ where sin θ = 2/10. Its area is the
        // sector 100θ less the triangle 2 · √96.
        Near(Math.PI * 100 - (100 * Math.Acos(Math.Sqrt(0.96)) - Math.Sqrt(96) * 2), pl.Area, 1e-6);
    }

    [Fact]
    public void TangentCirclesTouchTheirLines()
    {
        var bottom = new Segment(new Point2(0, 0), new Point2(4, 0));
        var left = new Segment(new Point2(0, 3), new Point2(0, 0));
        var hyp = new Segment(new Point2(4, 0), new Point2(0, 3));
        // Tangent-tangent-radius: picks near the corner of the right angle give the circle in that corner.
        var c = Flux.Geo.GetTTRCircle(bottom, left, new Point2(1, 0), new Point2(0, 1), 0.5);
        Near(0.5, c.X); Near(0.5, c.Y);
        // Tangent to three lines: the 3-4-5 triangle's incircle has radius 1 at (1,1).
        var ttt = Flux.Geo.GetTTTCircle(bottom, left, hyp, new Point2(1, 0), new Point2(0, 1), new Point2(2, 1.5));
        Assert.NotNull(ttt);
        // The incircle of a right triangle has r = (3 + 4 − 5) / 2 = 1, with its centre at (r, r).
        Near(1, ttt.Item1.X, 1e-6); Near(1, ttt.Item1.Y, 1e-6); Near(1, ttt.Item2, 1e-6);
    }

    [Fact]
    public void ArraysAddMovedCopiesToTheDrawing()
    {
        var dwg = new Drawing2();
        var hole = new E2Pline(Pline.MakeCircle(new Point2(10, 0), 1));
        dwg.Entities.Add(hole);
        // Polar array: 4 copies about the origin, a quarter turn apart.
        for (int k = 1; k < 4; k++)
        {
            var copy = hole.Clone<E2Pline>();
            copy.XForm(Matrix2.Rotation(Point2.Zero, k * Math.PI / 2));
            dwg.Entities.Add(copy);
        }
        // Rectangular array of the original: 2 more columns at pitch 5.
        for (int col = 1; col < 3; col++)
        {
            var copy = hole.Clone<E2Pline>();
            copy.XForm(Matrix2.Translation(col * 5, 0));
            dwg.Entities.Add(copy);
        }
        Assert.Equal(6, dwg.Entities.Count);
        // Every clone gets a UID of its own.
        Assert.Equal(6, dwg.Entities.Select(e => e.UID).Distinct().Count());
        var centres = dwg.E2Plines.Select(e => e.Pline.Bound).Select(b => new Point2((b.XMin + b.XMax) / 2, (b.YMin + b.YMax) / 2)).ToList();
        Assert.Contains(centres, p => p.EQ(new Point2(0, 10), 1e-6));
        Assert.Contains(centres, p => p.EQ(new Point2(-10, 0), 1e-6));
        Assert.Contains(centres, p => p.EQ(new Point2(20, 0), 1e-6));
        // The extremes are the copy at (−10, 0) and the column at (20, 0), each widened by radius
        // 1.
        Near(-11, dwg.Bound.XMin); Near(21, dwg.Bound.XMax);
        Near(10, hole.Pline.Bound.XMin + 1);                       // the original did not move
    }

    [Fact]
    public void JoinStitchesOpenPlinesIntoClosedOutlines()
    {
        var plines = new List<Pline>
        {
            Pline.MakeLine(new Point2(0, 0), new Point2(10, 0)),
            Pline.MakeLine(new Point2(10, 10), new Point2(10, 0.5)),  // reversed, 0.5 gap to the first
            Pline.MakeLine(new Point2(0, 10), new Point2(10, 10)),    // reversed
            Pline.MakeLine(new Point2(0, 10), new Point2(0, 0)),
            Pline.MakeLine(new Point2(50, 50), new Point2(60, 50)),   // far away: stays
            Square(2).Move(100, 0),                                     // closed: not touched
        };
        // Tolerance 1 bridges the 0.5 gap, and the reversed lines are turned round. The far line
        // and the closed square stay out of used.
        PlineStitcher.Stitch(plines, 1, 1e-6, out var stitched, out var used);
        var closed = Assert.Single(stitched);
        Assert.True(closed.IsClosed);
        Near(100, closed.Area, 1e-6);
        Assert.Equal([0, 1, 2, 3], used.Order());

        PlineStitcher.Stitch(plines, 0.1, 1e-6, out stitched, out used);  // the gap is too wide now
        Assert.Null(stitched);
        // A failed stitch uses none of its input.
        Assert.Empty(used);
    }

    [Fact]
    public void Join_TwoArcsWithAGap_BendsTheArcThatCanReach()
    {
        // a quarter arc r=1 and an arc r=10 apart: no circle of radius 1 spans the gap, one of radius 10 does
        var joiner = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Part).Assembly.GetType("Flux.Joiner", true));
        // This point lies on the r = 10 circle about (30, 0): 9.5² + 9.75 = 100.
        var end = new Point2(20.5, -Math.Sqrt(9.75));
        object[] plines = [Pline.MakeArc(new Point2(0, -1), Point2.Zero, new Point2(1, 0), true), Pline.MakeArc(new Point2(20, 0), new Point2(30, 0), end, true)];
        Assert.True((bool)joiner.GetType().GetMethod("JoinPlines", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(joiner, plines));
        var joined = (Pline)plines[0];
        Assert.Equal([1.0, 10.0], joined.Segs.Select(s => Math.Round(s.Radius, 6)));   // the small arc kept, the big one bent to it
        Assert.True(joined.P1.EQ(new Point2(0, -1)) && joined.P2.EQ(end));
    }

    [Fact]
    public void ToolHelpersAndLayerPens()
    {
        // A value within the tolerance counts as zero.
        Assert.Equal(0, 1e-7.Sign(1e-6));
        Assert.Equal(-1, (-0.5).Sign(1e-6));
        var lies = new List<double> { 0.1, 0.5, 0.5, 0.9 };
        Predicate<double> half = l => l.EQ(0.5);
        Assert.Equal(1, lies.IndexOf(half));
        Assert.Equal(2, lies.LastIndexOf(half));
        Segment?[] segs = [new Segment(Point2.Zero, new Point2(1, 0)), null];
        segs.Clear();
        Assert.All(segs, s => Assert.Null(s));

        var use = new LayerUse { Name = "Bend*.?" };
        // Case is ignored, * takes any run, ? takes exactly one character, and the match is
        // anchored at the start.
        Assert.Matches(use.RegExpForWildcard, "bendlines.A");
        Assert.DoesNotMatch(use.RegExpForWildcard, "Bend.AB");
        Assert.DoesNotMatch(use.RegExpForWildcard, "MyBend.A");

        var red = Color32.Red;
        Assert.Equal(red, UILayers.GetColor(ELayer.Drawing, EMood.Normal, red));
        // Nil gives no colour of its own, so the layer's colour is used.
        Assert.Equal(UILayers.Get(ELayer.Drawing).Color, UILayers.GetColor(ELayer.Drawing, EMood.Normal, Color32.Nil));
        // Hot ignores the given colour and takes the Hilite layer's.
        Assert.Equal(UILayers.Get(ELayer.Hilite).Color, UILayers.GetColor(ELayer.Drawing, EMood.Hot, red));
        // Dreamy lies halfway from red toward white: 127 is 255 / 2 rounded down.
        Assert.Equal(new Color32(255, 127, 127), UILayers.GetColor(ELayer.Drawing, EMood.Dreamy, red));
        Assert.NotEqual(UILayers.Get(ELayer.BendUp).LineType, UILayers.Get(ELayer.BendDown).LineType);
    }

    [Fact]
    public void ConnectedLines_GoOnWithATangentArc_UntilTheChainCloses()
    {
        // what ConnectedLinesMaker adds click by click (Ctrl: an arc leaving the last segment's slope)
        var dwg = new Drawing2();
        var first = new Segment(new Point2(0, 0), new Point2(100, 0));
        // Add returns false while the chain is open, and true once it closes on its start.
        Assert.False(dwg.Add(first.ToPline(), true));                                   // the chain goes on, its slope kept
        var arc = Pline.MakeArc(first.B, first.GetSlopeAt(1), new Point2(100, 50))[0];
        Assert.False(dwg.Add(arc.ToPline(), true));
        Assert.False(dwg.Add(Pline.MakeLine(new Point2(100, 50), new Point2(0, 50)), true));
        Assert.True(dwg.Add(Pline.MakeLine(new Point2(0, 50), new Point2(0, 0)), true));  // back at the start: ended
        var pl = Assert.Single(dwg.E2Plines).Pline;
        Assert.True(pl.IsClosed);
        // The arc from (100, 0) to (100, 50), leaving along +x, is a half circle of radius 25
        // outside the rectangle.
        Near(100 * 50 + Math.PI * 25 * 25 / 2, pl.Area);                         // the arc bulges out tangentially
    }

    [Fact]
    public void Notch_IsTheShorterWayRound()
    {
        // a 100 x 50 rectangle with a notch of 5 segments in its bottom edge, picked on either side of it
        var pl = new Pline([new(0, 0), new(40, 0), new(40, 10), new(50, 10), new(50, 5), new(60, 5), new(60, 0),
                            new(100, 0), new(100, 50), new(0, 50)]).Close();
        var notch = pl.GetNotch(new Point2(20, 0), new Point2(80, 0));
        // Up 10, across 10, down 5, across 10, down 5: five segments, 40 long.
        Assert.Equal(5, notch.Count);
        Near(40, notch.Perimeter);
        // The picks in the other order find the same notch, not the long way round.
        Assert.Equal(notch.Perimeter, pl.GetNotch(new Point2(80, 0), new Point2(20, 0)).Perimeter, 9);
        Assert.Null(pl.GetNotch(new Point2(20, 0), new Point2(40, 5)));         // neighbours
    }
}
