/*
 * Converts the program's own colour, point and pline types into WPF colours, brushes, points and
 * geometries (and points back), so drawing data can feed WPF elements.
 */
using System.Windows;
using System.Windows.Media;

namespace Flux;

/// <summary>Conversions between the WPF-free geometry and colour types and their WPF counterparts.</summary>
public static class WPFExtensions
{
    public static Color ToColor(this Color32 c) => Color.FromArgb(c.A, c.R, c.G, c.B);

    /// <summary>A frozen solid brush of the colour.</summary>
    public static SolidColorBrush ToBrush(this Color32 c)
    {
        var b = new SolidColorBrush(c.ToColor());
        // Frozen, the brush can't be changed and can be shared across threads.
        b.Freeze();
        return b;
    }

    public static Point ToPoint(this Point2 p) => new(p.X, p.Y);
    public static Point2 ToPoint2(this Point p) => new(p.X, p.Y);

    /// <summary>The pline as a frozen WPF geometry (arcs kept as arcs).</summary>
    public static Geometry ToGeometry(this Pline pl)
    {
        var geo = new StreamGeometry();
        using (var gc = geo.Open())
        {
            if (pl.Count > 0)
            {
                // The closed flag sets both filling and closing, so open plines are drawn as
                // unfilled strokes.
                gc.BeginFigure(pl.P1.ToPoint(), pl.IsClosed, pl.IsClosed);
                foreach (var s in pl.Segs)
                {
                    if (!s.IsCurved) { gc.LineTo(s.B.ToPoint(), true, true); continue; }
                    var size = new Size(s.Radius, s.Radius);
                    var dir = s.IsCCW ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                    // A full circle starts and ends at one point, which a single ArcTo can't
                    // express, so it is drawn as two arcs through its midpoint.
                    if (s.IsCircle)
                    {
                        gc.ArcTo(s.Midpoint.ToPoint(), size, 0, false, dir, true, true);
                        gc.ArcTo(s.B.ToPoint(), size, 0, false, dir, true, true);
                    }
                    else gc.ArcTo(s.B.ToPoint(), size, 0, s.IsMajorArc, dir, true, true);
                }
            }
        }
        geo.Freeze();
        return geo;
    }
}
