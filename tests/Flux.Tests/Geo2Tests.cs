using Geo;

namespace Flux.Tests;

/// <summary>The 2D geometry the drawing tools, snaps and nesting rest on.</summary>
public class Geo2Tests
{
    static Point2 P(double x, double y) => new(x, y);
    const double Tol = 1e-9;

    [Fact]
    public void LineIntersections_CrossTouchParallelExtended()
    {
        var a = new Segment(P(0, 0), P(10, 0));
        Assert.True(a.GetIntersections(new Segment(P(5, -5), P(5, 5)))[0].EQ(P(5, 0)));
        // touching at an end point counts; a miss does not, unless the other is extended
        Assert.Single(a.GetIntersections(new Segment(P(10, 0), P(10, 5))));
        var shortOne = new Segment(P(5, 2), P(5, 8));
        Assert.Empty(a.GetIntersections(shortOne));
        // With the fourth flag set, a miss gives null rather than an empty array.
        Assert.Null(a.GetIntersections(shortOne, false, false, true));
        Assert.True(a.GetIntersections(shortOne, true)[0].EQ(P(5, 0)));
        // Only the other segment is extended here; (20,0) lies beyond a's own end, so a must be
        // extended as well.
        Assert.Empty(a.GetIntersections(new Segment(P(20, -1), P(20, 1)), true));
        Assert.Single(a.GetIntersections(new Segment(P(20, -1), P(20, 1)), true, true));
        // parallel and collinear lines do not intersect
        Assert.Empty(a.GetIntersections(new Segment(P(0, 1), P(10, 1)), true, true));
        Assert.False(Geo.LineXLine(P(0, 0), P(1, 1), P(0, 1), P(1, 2), out _));
        Assert.True(new Segment(P(12, 0), P(20, 0)).IsExtensionOf(a));
    }

    [Fact]
    public void ArcIntersections_RangeTangentAndCircles()
    {
        // upper half circle r=5 about the origin, counter-clockwise from (5,0) to (-5,0)
        var arc = new Segment(P(5, 0), P(0, 0), P(-5, 0), true);
        Assert.Equal(Math.PI, arc.AngularSpan, 9);
        Assert.True(arc.GetPointAt(0.5).EQ(P(0, 5)));
        var vertical = new Segment(P(3, -10), P(3, 10));
        var hits = arc.GetIntersections(vertical);
        Assert.Single(hits);                       // (3,-4) is off the arc
        Assert.True(hits[0].EQ(P(3, 4)));
        Assert.Equal(2, arc.GetIntersections(vertical, false, true).Length);   // this arc as full circle
        var tangent = arc.GetIntersections(new Segment(P(-10, 5), P(10, 5)));
        Assert.Single(tangent);
        Assert.True(tangent[0].EQ(P(0, 5)));
        // Circles whose centres are exactly 2r apart touch at a single point.
        Assert.True(Geo.CircleXCircle(P(0, 0), 5, P(10, 0), 5, out var touch) && touch.Length == 1 && touch[0].EQ(P(5, 0)));
        Assert.False(Geo.CircleXCircle(P(0, 0), 1, P(10, 0), 1, out _));
        var c2 = new Segment(P(10, 0), P(5, 0), P(0, 0), false);         // lower half of circle about (5,0)
        // The full circles meet at (2.5, ±4.33), but the upper point is not on c2 and the lower
        // point is not on arc.
        Assert.Empty(arc.GetIntersections(c2));
        Assert.Equal(2, arc.GetIntersections(c2, true, true).Length);
    }

    [Fact]
    public void ArcDirection_LiesAndThreePointArcs()
    {
        // The middle point is one the arc passes through, so the path from (0,5) to (-5,0) runs
        // clockwise through 270°.
        var cw = new Segment(P(0, 5), P(5, 0), P(-5, 0));   // through (5,0): clockwise, three quarters
        Assert.False(cw.IsCCW);
        Assert.True(cw.Center.EQ(P(0, 0)));
        Assert.Equal(-1.5 * Math.PI, cw.AngularSpan, 9);
        // The lie follows the angle, so a point on the end's ray gives exactly 1.
        Assert.Equal(1.0, cw.GetLie(P(-10, 0)), 9);
        // (-1,5) falls in the unused quarter but nearer the start, so its lie goes below 0 rather
        // than above 1.
        Assert.True(cw.GetLie(P(-1, 5)) < 0);              // just before the start, not near the end
        Assert.Equal(-Math.PI / 2, new Segment(P(0, 5), P(0, 0), P(5, 0), false).GetSlopeAt(1), 9);
        var major = new Segment(P(5, 0), P(0, 0), P(0, -5), true);
        Assert.True(major.IsMajorArc);
        // A span of 1.5π at r 5 gives 7.5π.
        Assert.Equal(7.5 * Math.PI, major.Length, 9);
        // The quadrant points at 90° and 180° are 1/3 and 2/3 of the way along a 270° span; the 0°
        // start does not count as interior.
        var q = major.GetInteriorQuadrantLies();
        Assert.Equal(2, q.Length);
        Assert.Equal(1 / 3.0, q[0], 9);
        Assert.Equal(2 / 3.0, q[1], 9);
    }

    static Pline Slot() => new Pline().Add(P(0, 0)).Add(P(10, 0), P(10, 5), true).Add(P(10, 10)).Add(P(0, 10)).Close();

    [Fact]
    public void AreaWindingAndBound_WithArcs()
    {
        var rect = Pline.MakeRectangle(0, 0, 4, 3);
        Assert.Equal(12, rect.Area, 9);
        Assert.Equal(EWinding.CCW, rect.Winding);
        Assert.Equal(EWinding.CW, rect.Clone().Reverse().Winding);
        Assert.Equal(12, rect.Clone().Reverse().Area, 9);
        var slot = Slot();                                  // 10x10 square with a half disc bulging to the right
        Assert.Equal(100 + Math.PI * 12.5, slot.Area, 9);
        Assert.Equal(15, slot.Bound.XMax, 9);
        Assert.Equal(Math.PI * 4, Pline.MakeCircle(P(1, 1), 2).Area, 9);
        var bay = slot.Clone().Reverse();                   // same outline, other way: arc now clockwise
        Assert.Equal(EWinding.CW, bay.Winding);
        Assert.Equal(slot.Area, bay.Area, 9);
    }

    [Fact]
    public void Containment_ExactAcrossArcs()
    {
        var slot = Slot();
        Assert.Equal(EContainment.Yes, slot.Contains(P(14, 5), 0));       // inside the bulge
        Assert.Equal(EContainment.No, slot.Contains(P(14, 9), 0));        // beside it
        Assert.Equal(EContainment.On, slot.Contains(P(15, 5), 1e-6));
        var dent = new Pline().Add(P(0, 0)).Add(P(10, 0), P(10, 5), false).Add(P(10, 10)).Add(P(0, 10)).Close();
        // (7,5) lies within 5 of the centre (10,5), so the inward arc excludes it.
        Assert.False(dent.QContains(P(7, 5)));                            // cut out by a concave arc
        Assert.True(dent.QContains(P(3, 5)));
        Assert.True(Pline.MakeCircle(P(0, 0), 5).QContains(P(3, 3)));
    }

    [Fact]
    public void Offset_RoundsOpeningCornersAndTrimsClosingOnes()
    {
        var rect = Pline.MakeRectangle(0, 0, 10, 4);
        var grown = Assert.Single(rect.Offset(-1));                       // right of a CCW outline = outward
        // The grown area is 10×4 + perimeter 28 × 1 + four quarter discs of r 1 = 40 + 28 + π.
        Assert.Equal(40 + 2 * 14 + Math.PI, grown.Area, 6);
        Assert.Equal(4, grown.Segs.Count(s => s.IsCurved));
        var shrunk = Assert.Single(rect.Offset(1));
        Assert.Equal(8 * 2, shrunk.Area, 6);
        // The height of 4 is less than 2 × 3, so nothing is left.
        Assert.Empty(rect.Offset(3));                                     // thinner than twice the offset
        var slot = Slot();
        var inner = Assert.Single(slot.Offset(1));
        Assert.Equal(72 + Math.PI * 8, inner.Area, 6);                    // arc radius 5 -> 4, body 9x8
        var seg = new Segment(P(0, 0), P(10, 0));
        Assert.True(seg.Offset(2).A.EQ(P(0, 2)));                         // positive is to the left
        // Left of a CCW arc points toward its centre, so the radius goes from 5 down to 3.
        Assert.Equal(3, new Segment(P(5, 0), P(0, 0), P(-5, 0), true).Offset(2).Radius, 9);
        var half = new Pline().Add(P(5, 0), P(0, 0), true).Add(P(-5, 0)).Close();   // arc and chord: two segments sharing both nodes
        // The offset runs on its own task so that a hang fails the test after 10 s instead of
        // stalling the run.
        var run = Task.Run(() => half.Offset(1).ToList());
        Assert.True(run.Wait(10000), "the offset of a half disc does not end");
        // For a circular segment, r²·acos(d/r) − d·√(r² − d²) with r 4 and d 1 gives 16·acos(0.25)
        // − √15.
        Assert.Equal(16 * Math.Acos(0.25) - Math.Sqrt(15), Assert.Single(run.Result).Area, 6);   // the part of the r=4 disc above y=1
    }

    [Fact]
    public void TangentCircles()
    {
        // 3-4-5 triangle: incircle r=1 at (1,1), chosen by picks on the sides
        var s0 = new Segment(P(0, 0), P(4, 0)); var s1 = new Segment(P(4, 0), P(0, 3)); var s2 = new Segment(P(0, 3), P(0, 0));
        // The picks choose which of the circles tangent to all three is returned.
        var c = Geo.GetTTTCircle(s0, s1, s2, s0.Midpoint, s1.Midpoint, s2.Midpoint);
        Assert.True(c.Item1.EQ(P(1, 1)));
        Assert.Equal(1, c.Item2, 9);
        // two circles and a line: both circles r=1 at (+-3,1) on the x axis; circle between, above the axis
        var left = new Segment(P(-2, 1), P(-3, 1), P(-2, 1), true); left.SetCircle(true);
        var right = new Segment(P(4, 1), P(3, 1), P(4, 1), true); right.SetCircle(true);
        var c2 = Geo.GetTTTCircle(left, right, s0, P(-2, 1), P(2, 1), P(0, 0));
        // centre (0, r): dist to (3,1) = 1 + r  =>  9 + (r-1)^2 = (r+1)^2  =>  r = 9/4
        Assert.True(c2.Item1.EQ(P(0, 2.25)));
        Assert.Equal(2.25, c2.Item2, 9);
        // fillet of two perpendicular lines, the quadrant picked by the hints
        var cen = Geo.GetTTRCircle(new Segment(P(0, 0), P(10, 0)), new Segment(P(0, 0), P(0, 10)), P(5, 0), P(0, 5), 2);
        Assert.True(cen.EQ(P(2, 2)));
        Assert.True(Geo.GetTTRCircle(new Segment(P(0, 0), P(10, 0)), new Segment(P(0, 0), P(0, 10)), P(-5, 0), P(0, -5), 2).EQ(P(-2, -2)));
        Assert.True(Geo.Get3PCircleCenter(P(1, 0), P(0, 1), P(-1, 0)).EQ(P(0, 0)));
        // Collinear points have no circle through them.
        Assert.True(Geo.Get3PCircleCenter(P(0, 0), P(1, 1), P(2, 2)).IsNil);
        // The centre lies 1 from the chord midpoint (√(2 − 1)); the flag picks the side: false is
        // left of (0,0)→(2,0).
        Assert.True(Geo.Get2PCircleCenter(P(0, 0), P(2, 0), Math.Sqrt(2), false).EQ(P(1, 1)));
        Assert.True(Geo.Get2PCircleCenter(P(0, 0), P(2, 0), Math.Sqrt(2), true).EQ(P(1, -1)));
    }

    [Fact]
    public void Boolean_OverlappingRectangles()
    {
        var a = Pline.MakeRectangle(0, 0, 10, 10);
        var b = Pline.MakeRectangle(5, 5, 15, 15).Reverse();             // winding of the input must not matter
        // 100 + 100 − 25 for the shared 5×5.
        Assert.Equal(175, Assert.Single(Boolean.Union([a, b])).Area, 6);
        Assert.Equal(25, Assert.Single(PlineBoolean.DoOperation(PlineBoolean.EOp.Intersection, [a, b])).Area, 6);
        var diff = Assert.Single(PlineBoolean.DoOperation(PlineBoolean.EOp.Subtraction, [a, b]));
        Assert.Equal(75, diff.Area, 6);
        // The L-shaped remainder has six corners.
        Assert.Equal(6, diff.Count);
        var hole = PlineBoolean.DoOperation(PlineBoolean.EOp.Subtraction, [a, Pline.MakeCircle(P(5, 5), 2)]).ToList();
        Assert.Equal(2, hole.Count);
        // the circle is flattened (within 0.005) before clipping
        Assert.InRange(hole.Single(p => p.IsOuter).Area - hole.Single(p => !p.IsOuter).Area - (100 - 4 * Math.PI), 0, 0.1);
    }

    [Fact]
    public void Transforms_ComposeInvertAndMirror()
    {
        var m = Matrix2.Rotation(P(1, 1), Math.PI / 2) * Matrix2.Translation(3, 0);
        // (2,1) turned 90° about (1,1) gives (1,2), and then +3 in x gives (4,2).
        Assert.True((P(2, 1) * m).EQ(P(4, 2)));                           // rotated first, then moved
        Assert.True((P(2, 1) * m * m.GetInverse()).EQ(P(2, 1)));
        var mir = Matrix2.Mirror(P(0, 0), P(1, 1));
        Assert.True((P(2, 0) * mir).EQ(P(0, 2)));
        var slot = Slot();
        var img = slot.Xformed(mir);
        // A mirror reverses the winding and the arc's direction but keeps the area.
        Assert.Equal(EWinding.CW, img.Winding);
        Assert.Equal(slot.Area, img.Area, 9);
        Assert.True(img[1].Center.EQ(P(5, 10)) && !img[1].IsCCW);
        Assert.NotNull(slot.SimilarTo(slot.Xformed(Matrix2.Rotation(1) * Matrix2.Translation(7, 3)), false, 1e-6));
        Assert.Null(slot.SimilarTo(Pline.MakeRectangle(0, 0, 15, 10), true, 1e-6));
    }

    [Fact]
    public void Editing_SliceDetourTurnAndPath()
    {
        var rect = Pline.MakeRectangle(0, 0, 10, 10);
        Assert.Equal(Math.PI / 2, rect.GetTurnAngle(1), 9);
        // Parameters count whole segments: 3.5 is the middle of the last edge at (0,5) and 0.5 is
        // the middle of the first at (5,0).
        var s = rect.Slice(3.5, 0.5);                                    // wraps through the start
        Assert.True(s.P1.EQ(P(0, 5)) && s.P2.EQ(P(5, 0)));
        Assert.Equal(10, s.Perimeter, 9);
        // notch the bottom edge: drop the part between (3,0) and (7,0)
        var notch = new Pline().AddM(P(3, 0), P(3, 2), P(7, 2), P(7, 0));
        // The hint point picks the stretch that is replaced: 100 − 4×2 = 92.
        var d = rect.Detoured(notch, P(5, 0));
        Assert.Equal(92, d.Area, 9);
        Assert.True(d.IsClosed);
        var parts = rect.SegReplaced(0, new Segment(P(0, 0), P(8, 0)));
        Assert.Single(parts);
        Assert.Equal(4, parts[0].Count);
        var path = new Pline("M0,0 L10,0 A5,5 0 0 1 10,10 H0 Z");
        Assert.True(path.IsClosed);
        Assert.Equal(Slot().Area, path.Area, 9);
        // The crossing at (5,5) splits the bow tie into two triangles, each of base 10 and height
        // 5, giving 25 apiece.
        var loops = new Pline().AddM(P(0, 0), P(10, 10), P(10, 0), P(0, 10)).Close().CleanupLoops().ToList();
        Assert.Equal(2, loops.Count);
        Assert.All(loops, l => Assert.Equal(25, l.Area, 9));
    }
}
