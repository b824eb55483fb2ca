namespace Flux;

/// <summary>How <see cref="Lux.Draw(EDraw, IEnumerable{Point3})"/> joins the points it is given.</summary>
public enum EDraw
{
    // separate points
    Point, Dots, Nodes, Vertex,
    // points taken in pairs
    Lines, LineList, LineSegments, Segment, Edges, DashedLines, DualLines, Arrows, Plines, PolylineList,
    // lines from the first point to each other one
    IsoLines,
    // one line through all points
    Line, LineStrip, Polyline, Pline, Shape, Curve, NarrowPline, Dashed1, Arrow, BuildColor,
    // closed
    LineLoop, Polygon,
    // faces of four points
    Quads,
    // cubic Bezier curves, four control points each
    Bezier4LinesStrip,
}
