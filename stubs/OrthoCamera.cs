// Renderer stand-in (part of Lux, see Lux.cs): the orthographic camera of a scene. Maps world points to
// viewport pixels and back, and casts the ray under a pixel. Pixel y grows downwards.
namespace OpenGL;

/// <summary>An orthographic camera: a centre, a view orientation and a scale in pixels per mm.</summary>
public sealed class OrthoCamera
{
    /// <summary>World point shown at the centre of the viewport.</summary>
    public Point3 Center = Point3.Zero;
    /// <summary>Screen right, screen up and towards the eye, as world directions (orthonormal).</summary>
    public Vector3 AxisX = Vector3.XAxis, AxisY = Vector3.YAxis, AxisZ = Vector3.ZAxis;
    /// <summary>Zoom: pixels per world millimetre.</summary>
    public double PixelsPerMM = 1;
    /// <summary>Viewport size in pixels.</summary>
    public double Width = 800, Height = 600;
    /// <summary>Half length of picking rays, in mm.</summary>
    public double Depth = 1e5;

    /// <summary>Sets the orientation from the screen-right and screen-up world directions.</summary>
    public void SetAxes(Vector3 x, Vector3 y)
    {
        AxisX = x.Normalized();
        AxisZ = (AxisX * y).Normalized();
        AxisY = AxisZ * AxisX;
    }

    /// <summary>True when the camera looks straight down the world Z axis.</summary>
    public bool IsTopView => AxisZ.Z > 1 - 1e-9;

    /// <summary>A world point expressed in view coordinates (mm, relative to the centre).</summary>
    public Vector3 ToView(Point3 p)
    {
        var d = p - Center;
        return new Vector3(d.Dot(AxisX), d.Dot(AxisY), d.Dot(AxisZ));
    }

    /// <summary>The viewport pixel where world point <paramref name="p"/> is shown.</summary>
    public Point2 WorldToPixel(Point3 p)
    {
        var v = ToView(p);
        return new Point2(Width / 2 + v.X * PixelsPerMM, Height / 2 - v.Y * PixelsPerMM);
    }

    /// <summary>The point under pixel <paramref name="pix"/> in the plane through the centre facing the eye.</summary>
    public Point3 PixelToViewPlane(Point2 pix)
        => Center + AxisX * ((pix.X - Width / 2) / PixelsPerMM) + AxisY * ((Height / 2 - pix.Y) / PixelsPerMM);

    /// <summary>The ray under pixel <paramref name="pix"/>, from the eye side into the scene.</summary>
    public Line3 GetRay(Point2 pix)
    {
        var p = PixelToViewPlane(pix);
        return new Line3(p + AxisZ * Depth, p - AxisZ * Depth);
    }

    /// <summary>The point of the world XY plane under pixel <paramref name="pix"/>.</summary>
    public Point2 PixelToWorld(Point2 pix)
    {
        var p = PixelToViewPlane(pix);
        if (Math.Abs(AxisZ.Z) < 1e-9)
            return new Point2(p.X, p.Y);
        var q = p - AxisZ * (p.Z / AxisZ.Z);
        return new Point2(q.X, q.Y);
    }

    /// <summary>Centres and scales the camera so that the view-space box of <paramref name="pts"/> fills the viewport.</summary>
    public void Fit(IEnumerable<Point3> pts, double margin)
    {
        double x0 = double.MaxValue, y0 = double.MaxValue, z0 = double.MaxValue;
        double x1 = double.MinValue, y1 = double.MinValue, z1 = double.MinValue;
        foreach (var p in pts)
        {
            var v = ToView(p);
            x0 = Math.Min(x0, v.X); x1 = Math.Max(x1, v.X);
            y0 = Math.Min(y0, v.Y); y1 = Math.Max(y1, v.Y);
            z0 = Math.Min(z0, v.Z); z1 = Math.Max(z1, v.Z);
        }
        if (x0 > x1)
            return;
        Center = Center + AxisX * ((x0 + x1) / 2) + AxisY * ((y0 + y1) / 2) + AxisZ * ((z0 + z1) / 2);
        double w = Math.Max(x1 - x0, 1e-6) * (1 + 2 * margin), h = Math.Max(y1 - y0, 1e-6) * (1 + 2 * margin);
        PixelsPerMM = Math.Min(Width / w, Height / h);
    }
}
