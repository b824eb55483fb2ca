/*
 * Checks dimension entities, sheet-metal profiles, standard shapes, segment extend and join edits,
 * and the save/load and settings paths. Each test builds its objects directly and asserts on the
 * values, bounds and texts they produce. Texts are read from each dimension's generated block, so
 * the assertions also check that the block is redone when the text or the drawing's settings
 * change. The part-file test writes a temporary file and deletes it in a finally block. The
 * settings test reaches the dimension page through reflection, the way a property editor would.
 */
namespace Flux.Tests;

/// <summary>Dimensions (text and measure), profiles, standard shapes and the extend tool's segment edits.</summary>
public class DimensionTests
{
    static Point2 P(double x, double y) => new(x, y);
    /// <summary>
    /// Texts come back in block order, so each assertion also fixes the line order, with the part
    /// before a "|" coming first.
    /// </summary>
    static List<string> Texts(E2Dimension d) => d.Block.Entities.OfType<E2Text>().Select(a => a.Text).ToList();

    [Fact]
    public void Linear_MeasuresAlongDirection_TextFromSettingsOrTyped()
    {
        var dwg = new Drawing2();
        // With direction 0 only the X difference is measured: (0,0) to (30,40) gives 30, not the
        // distance 50, and empty text shows the formatted value.
        var h = new E2Dim2P(P(0, 0), P(30, 40), P(15, -10), 0, "");
        Assert.Equal(30, h.Value, 9);
        Assert.Equal(["30"], Texts(h));
        // The direction atan2(1, 3) is the slope of (10, 10/3), so the full length sqrt(100 +
        // 100/9) ≈ 10.541 is measured; "<>" takes that value and "|" starts a second line.
        var aligned = new E2Dim2P(P(0, 0), P(10, 10.0 / 3), P(0, 5), Math.Atan2(1, 3), "<> mm|typ.");
        // Adding it to the drawing makes the drawing's DimSettings apply, which the next
        // assignment relies on.
        dwg.Entities.Add(aligned);
        Assert.Equal(["10.54 mm", "typ."], Texts(aligned));
        dwg.DimSettings = new DimSettings { DimLinDecimals = 1 };
        Assert.Equal(["10.5 mm", "typ."], Texts(aligned));   // regenerated for the drawing's settings
        // extension lines run from offset past the points to extend beyond the dimension line at y = -10
        Assert.Equal(-10 - h.Extend, h.Bound.YMin, 6);
        // A quarter turn moves the points and the direction together, so the measured value stays
        // 30.
        h.XForm(Matrix2.Rotation(Math.PI / 2));
        Assert.Equal(30, h.Value, 9);
    }

    [Fact]
    public void Angle_TakesTheSideOfTheTextPoint()
    {
        // The text point (5,5) lies between the arms (10,0) and (0,10) about (0,0), so the 90°
        // sector is dimensioned.
        var quarter = new E2DimAngle(P(0, 0), P(10, 0), P(0, 10), P(5, 5), "", true, true);
        Assert.Equal(["90°"], Texts(quarter));
        // The text point (-5,-5) lies outside that quarter, so the other side is taken: 360 - 90 =
        // 270.
        var reflex = new E2DimAngle(P(0, 0), P(10, 0), P(0, 10), P(-5, -5), "", true, true);
        Assert.Equal(270, reflex.Value, 9);
        // Typed text replaces the value; 15.71 is the length of a quarter arc of radius 10 (5π).
        var arcLen = new E2DimAngle(P(0, 0), P(10, 0), P(0, 10), P(5, 5), "15.71", true, false);
        Assert.Equal(["15.71"], Texts(arcLen));
    }

    [Fact]
    public void Radius_Diameter_Ordinate_Callout()
    {
        // Centre (0,0) and radius 5: the radius kind shows R5 and the diameter kind shows Ø10,
        // twice the radius.
        var r = new E2DimRad(P(0, 0), 5, P(20, 0), E2DimRad.EKind.Radius, "", false);
        var d = new E2DimRad(P(0, 0), 5, P(20, 0), E2DimRad.EKind.Diameter, "", false);
        Assert.Equal(["R5", "Ø10"], [.. Texts(r), .. Texts(d)]);
        // The radius line reaches no further left than the centre.
        Assert.True(d.Bound.XMin < -4.9 && r.Bound.XMin > -0.1);   // the diameter line crosses the circle
        // With a vertical leader (angle π/2, to (25,20)) the text is the X distance between (25,7)
        // and (5,2), 20; with a horizontal leader it is the Y distance, 5.
        var ox = new E2DimOrd(P(25, 7), P(5, 2), P(25, 20), Math.PI / 2, "", ETextAlign.END);
        var oy = new E2DimOrd(P(25, 7), P(5, 2), P(40, 7), 0, "", ETextAlign.END);
        Assert.Equal(["20", "5"], [.. Texts(ox), .. Texts(oy)]);
        // The callout's text sits past its second point (10,10), so its mid point lies right of x
        // = 10.
        var c = new E2DimCallout(P(0, 0), P(10, 10), "ABC");
        Assert.Equal(["ABC"], Texts(c));
        Assert.True(c.PtTxtMid.X > 10);
    }

    [Fact]
    public void Profile_LaysOutFlanges_AndShowsLengthsByStyle()
    {
        var prof = new Profile("Steel", 2) { Radius = 2 };
        prof.Segments.Add(new PrSeg(prof, 50, 90));
        prof.Segments.Add(new PrSeg(prof, 30, 90));
        // The last segment has no bend after it, so Normalize sets its angle to 0.
        prof.Normalize();
        Assert.Equal(0, prof.Segments[1].Angle);
        // mid-plane radius 3, mold point 3 past each tangent point: straight parts 47 and 27 plus a quarter arc
        var path = prof.Path;
        Assert.Equal(47 + 27 + 1.5 * Math.PI, path.Perimeter, 6);
        Assert.True(path.P2.EQ(P(50, 30), 1e-9));
        var outline = prof.Outline;
        Assert.True(outline.IsClosed);
        // The outline is the path widened to the thickness 2, so its area is twice the path
        // length.
        Assert.Equal(2 * path.Perimeter, outline.Area, 6);
        var s = prof.Segments[0];
        Assert.Equal(1, s.DimStyleCorrection, 9);          // outside: half a thickness past the mid-plane
        s.DimStyle = (int) PrSeg.EDimStyle.Tangent;
        // The tangent style measures to the tangent point, 3 short of the mold point.
        Assert.Equal(-3, s.DimStyleCorrection, 9);
        // (52,20) lies beside the second flange, which rises along x = 50, so index 1 is closest.
        Assert.Equal(1, prof.GetClosestSeg(P(52, 20)));
        prof.ExtrudeLength = 100;
        var flat = ExtensionsEx.MakeExtrudedDwg(prof).Dwg;                  // straight parts plus the bend allowance
        // The allowance is π/2 × (radius 2 + 0.4 × thickness 2) = π/2 × 2.8, added to the straight
        // parts 47 and 27.
        Assert.Equal(47 + 27 + Math.PI / 2 * (2 + 0.4 * 2), flat.Bound.Width, 9);
        // The single bendline lies in the middle of the allowance: 47 plus half of π/2 × 2.8.
        Assert.Equal(47 + Math.PI / 4 * 2.8, flat.Bendlines.Single().Pts[0].X, 9);
        // Turning the polyline back into a profile gives corner-to-corner lengths 50 and 30 and a
        // 90° bend.
        var back = Pline.MakeLine(P(0, 0), P(50, 0)).Add(P(50, 30)).ToProfile(2);
        Assert.Equal((50.0, 30.0, 90.0), (back.Segments[0].Length, back.Segments[1].Length, back.Segments[0].Angle));
    }

    [Fact]
    public void Shapes_AreClosedOutlines_AndPatternsRepeatThem()
    {
        // The Circle parameter is a diameter: 20 gives the area π × 10².
        Assert.Equal(Math.PI * 100, ShapeMaker.Make(ShapeId.Circle, [20]).Area, 6);
        var pent = ShapeMaker.Make(ShapeId.IPentagon, [20]);
        // A pentagon with parameter 20 has perimeter 100, so 20 is its side.
        Assert.Equal(100, pent.Perimeter, 9);
        var slot = ShapeMaker.Make(ShapeId.Curve2, [20, 60, 5]);
        // An arc slot 5 wide over 60° on a centre radius of 10 has a band area of π/3 × 10 × 5;
        // its two round ends make one circle of radius 2.5.
        Assert.Equal(Math.PI / 3 * 10 * 5 + Math.PI * 6.25, slot.Area, 6);
        var rounded = ShapeMaker.Make(ShapeId.XinJian32, [30, 20, 3]);
        // A 30 × 20 rectangle with corner radius 3 loses (1 - π/4) × 9 at each corner, (4 - π) × 9
        // in all.
        Assert.Equal(600 - (4 - Math.PI) * 9, rounded.Area, 6);
        // Every shape but None and Helix must build a closed outline from the same six parameters;
        // the id names a shape that fails.
        foreach (var id in Enum.GetValues<ShapeId>().Where(a => a is not ShapeId.None and not ShapeId.Helix))
        {
            var pl = ShapeMaker.Make(id, [30, 20, 8, 10, 4, 3]);
            Assert.True(pl.IsClosed && pl.Area > 1, id.ToString());
        }
        var sd = new StdShapeDesc(ShapeId.Circle, P(0, 0), 0, [10]);
        // With [50, 6, 0], six copies are made, each with its centre 50 from (0,0).
        var ring = ShapeMaker.MakePattern(sd, EPattern.CircularArray, [50, 6, 0]).ToList();
        Assert.Equal(6, ring.Count);
        Assert.All(ring, a => Assert.Equal(50, a.Bound.Center.DistTo(P(0, 0)), 6));
        // A 3 × 4 grid gives 12 copies.
        Assert.Equal(12, ShapeMaker.MakePattern(sd, EPattern.GridArray, [3, 4, 20, 20, 0]).Count());
    }

    [Fact]
    public void Extend_And_Join_Segments()
    {
        var line = new Segment(P(0, 0), P(10, 0));
        // Extending end B by 5 moves (10,0) to (15,0) and reports that point.
        Assert.True(SegmentEdit.ExtendedBy(line, false, 5, out var pt).Value.B.EQ(P(15, 0)) && pt.EQ(P(15, 0)));
        // A negative length trims instead: A moves 4 inward.
        Assert.True(SegmentEdit.ExtendedBy(line, true, -4, out _).Value.A.EQ(P(4, 0)));
        // Trimming by the whole length 10 leaves nothing, so null is returned.
        Assert.Null(SegmentEdit.ExtendedBy(line, true, -10, out _));
        var arc = new Segment(P(10, 0), P(0, 0), P(0, 10), true);
        // Extending the quarter arc about (0,0) by its own length carries it on round the circle
        // to (-10,0).
        Assert.True(SegmentEdit.ExtendedBy(arc, false, arc.Length, out _).Value.B.EQ(P(-10, 0), 1e-9));
        // an L: both ends extended to the corner; a cross: each trimmed to the side it was picked on
        var l = SegmentEdit.Join(line, 0.2, new Segment(P(15, 5), P(15, 20)), 0.8, out pt);
        Assert.True(pt.EQ(P(15, 0)) && l[0].B.EQ(pt) && l[1].A.EQ(pt) && l[1].B.EQ(P(15, 20)));
        var x = SegmentEdit.Join(new Segment(P(0, 0), P(20, 0)), 0.1, new Segment(P(10, -5), P(10, 5)), 0.9, out _);
        Assert.True(x[0].B.EQ(P(10, 0)) && x[1].A.EQ(P(10, 0)) && x[1].B.EQ(P(10, 5)));
        // Parallel segments never meet, so there is no join.
        Assert.Null(SegmentEdit.Join(line, 0.5, new Segment(P(0, 1), P(10, 1)), 0.5, out _));
    }

    [Fact]
    public void PartFile_KeepsDimensionsAndProfiles()
    {
        var part = new Part { Dwg = new Drawing2(), Thickness = 2 };
        var dim = new E2Dim2P(P(0, 0), P(30, 0), P(15, 10), 0, "A|B") { ArrowSize = 4, TxtPos = Sheaf.EDimTextPos.Below };
        var prof = new Profile("Steel", 2) { Origin = P(5, 5) };
        prof.Segments.AddRange([new PrSeg(prof, 40, -90, 4), new PrSeg(prof, 20)]);
        part.Dwg.Entities.AddRange([dim, new E2DimRad(P(1, 1), 3, P(9, 9), E2DimRad.EKind.Diameter, "", true), new E2Profile(prof)]);
        var file = Path.GetTempFileName();
        try
        {
            Assert.True(part.SaveFX(file));
            // Entities load in the order they were added, so the indexes below match.
            var ents = Part.LoadFX(file, Part.EFXLoadFlags.Base).Dwg.Entities;
            var d = (E2Dim2P) ents[0];
            Assert.Equal(("A|B", 4.0, Sheaf.EDimTextPos.Below, 30.0), (d.Text, d.ArrowSize, d.TxtPos, d.Value));
            Assert.Equal(new DimSettings().DimExtend, d.Extend);  // not set: still the drawing's
            // The reloaded radius-3 diameter dimension yields Ø6 again.
            Assert.Equal(["Ø6"], Texts((E2Dimension) ents[1]));
            var p = ((E2Profile) ents[2]).Profile;
            // The third PrSeg argument comes back as Radius 4, and the origin is kept.
            Assert.Equal((40.0, -90.0, 4.0, 5.0), (p.Segments[0].Length, p.Segments[0].Angle, p.Segments[0].Radius, p.Origin.X));
            Assert.Equal(prof.Outline.Area, p.Outline.Area, 9);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public void DimSettings_AreAPageOfThePartSettings_AndTheirValuesRedoTheDimensions()
    {
        var part = new Part { Dwg = new Drawing2() };
        var d = new E2Dim2P(P(0, 0), P(10.456, 0), P(5, -10), 0, "");
        part.Dwg.Entities.Add(d);
        // 10.456 at the default two decimals shows as 10.46.
        Assert.Equal(["10.46"], Texts(d));
        // the page SheafEdit starts the part settings at (EPreset.Part: startPage = typeof(DimSettings))
        var page = (Sheaf) typeof(PartSettings).GetProperties().Single(p => p.PropertyType == typeof(DimSettings)).GetValue(part.Settings);
        Assert.Same(part.Dwg.DimSettings, page);
        // Every property DimSettings declares must have an SH member of the same name.
        var decimals = page.GetType().GetProperty(nameof(SH.DimLinDecimals));
        Assert.All(page.GetType().GetProperties().Where(p => p.DeclaringType == typeof(DimSettings)), p => Assert.True(Enum.TryParse<SH>(p.Name, out _)));
        decimals.SetValue(page, 1);                                         // as SheafEdit.SetValue sets it
        // Setting the value through reflection is enough to redo the text: 10.456 at one decimal
        // is 10.5.
        Assert.Equal(["10.5"], Texts(d));
    }
}
