namespace Flux;

/// <summary>Segment edits of the extend tool (Extender): moving one end along the segment's own line or circle, and
/// joining two segments at their crossing.</summary>
public static class SegmentEdit
{
    /// <summary>A line, or an arc on the same circle and in the same sense, from a to b.</summary>
    public static Segment Remade(Segment s, Point2 a, Point2 b)
        => s.IsCurved ? new Segment(a, s.Center, b, s.IsCCW) : new Segment(a, b);

    /// <summary>The segment with its start (atStart) or end moved to pt.</summary>
    public static Segment WithEnd(Segment s, bool atStart, Point2 pt)
        => atStart ? Remade(s, pt, s.B) : Remade(s, s.A, pt);

    /// <summary>The segment lengthened at its start or end by dist along its line or circle (negative shortens); null if
    /// it would vanish. pt is the new end.</summary>
    public static Segment? ExtendedBy(Segment s, bool atStart, double dist, out Point2 pt)
    {
        pt = Point2.Nil;
        double len = s.Length;
        if (len <= 0 || -dist >= len) return null;
        pt = s.GetPointAt(atStart ? -dist / len : 1 + dist / len);
        return WithEnd(s, atStart, pt);
    }

    /// <summary>The point of the segment's line (or circle) nearest pt: where a dragged end goes.</summary>
    public static Point2 OnCarrier(Segment s, Point2 pt)
        => s.IsCurved ? pt.SnapToCircle(s.Center, s.Radius) : pt.SnapToLine(s.A, s.B);

    /// <summary>The segment keeping its part on the side of the pick (at lie), its other end moved to pt; null if
    /// nothing is left.</summary>
    public static Segment? KeepSide(Segment s, double lie, Point2 pt)
    {
        var seg = lie <= s.GetLie(pt) ? Remade(s, s.A, pt) : Remade(s, pt, s.B);
        return seg.A.EQ(seg.B) ? null : seg;
    }

    /// <summary>Two segments (each picked at a lie) trimmed or extended to their crossing nearest the picks; null if
    /// they do not cross (even extended) or one would vanish. pt is the crossing.</summary>
    public static Segment[] Join(Segment s1, double lie1, Segment s2, double lie2, out Point2 pt)
    {
        pt = Point2.Nil;
        var inters = s1.GetIntersections(s2, true, true, true);
        if (inters == null) return null;
        Point2 pick1 = s1.GetPointAt(lie1), pick2 = s2.GetPointAt(lie2);
        var x = inters.MinBy(p => p.DistTo(pick1) + p.DistTo(pick2));
        var seg1 = KeepSide(s1, lie1, x);
        var seg2 = KeepSide(s2, lie2, x);
        if (seg1 == null || seg2 == null) return null;
        pt = x;
        return [seg1.Value, seg2.Value];
    }
}
