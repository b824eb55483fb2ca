using System.Runtime.CompilerServices;
using OpenGL;

namespace Flux;

/// <summary>
/// What the viewport shows: a tree of VModels under <see cref="Root"/> and the camera looking at it.
/// Watchers hear <see cref="EProp.Xfm"/> on every camera change and <see cref="EProp.Zoom"/> when the scale changes.
/// </summary>
public class Scene : INotifyPropChanged
{
    /// <summary>A 2D scene, seen from above, showing <paramref name="bound"/>.</summary>
    public Scene(VModel root, Bound2 bound)
    {
        Root = root;
        TotalBound2 = bound;
        mBound3 = new Bound3(bound.XMin, bound.YMin, 0, bound.XMax, bound.YMax, 0);
        ZoomExtents();
    }

    /// <summary>A 3D scene showing <paramref name="bound"/>, seen from <see cref="Viewpoint.Isometric"/>.</summary>
    public Scene(VModel root, Bound3 bound)
    {
        Root = root;
        Is3DProjection = true;
        mBound3 = bound;
        TotalBound2 = new Bound2(bound.XMin, bound.YMin, bound.XMax, bound.YMax);
        Viewpoint = Viewpoint.Isometric;
    }

    public readonly VModel Root;

    /// <summary>True for a 3D scene; a 2D scene always looks from above.</summary>
    public bool Is3DProjection { get; }

    /// <summary>Finds the VModel under a world point before the drawn primitives are searched (2D scenes).</summary>
    public Func<Point2, VModel> Picker2D { get; set; }

    /// <summary>The region that zoom-extents shows.</summary>
    public Bound2 TotalBound2
    {
        get => mTotal2;
        set
        {
            mTotal2 = value;
            if (!Is3DProjection && !value.IsEmpty) mBound3 = new Bound3(value.XMin, value.YMin, 0, value.XMax, value.YMax, 0);
        }
    }

    /// <summary>The camera (for the renderer).</summary>
    public OrthoCamera Camera { get; } = new() { Width = Lux.ViewportWidth, Height = Lux.ViewportHeight };

    /// <summary>Viewport size in pixels (width, height).</summary>
    public Point2 Viewport => new(Camera.Width, Camera.Height);

    /// <summary>Zoom in pixels per world mm.</summary>
    public double PixelsPerMM => Camera.PixelsPerMM;

    /// <summary>Zoom relative to zoom-extents.</summary>
    public double ZoomFactor
    {
        get => Camera.PixelsPerMM / ExtentsScale();
        set
        {
            Camera.PixelsPerMM = value * ExtentsScale();
            Changed(true);
        }
    }

    /// <summary>Offset of the view centre from the middle of the scene, in view mm (right, up).</summary>
    public Vector2 PanVector
    {
        get
        {
            var v = Camera.ToView(mBound3.Midpoint);
            return new Vector2(-v.X, -v.Y);
        }
        set
        {
            var v = Camera.ToView(mBound3.Midpoint);
            Camera.Center = Camera.Center + Camera.AxisX * (v.X + value.X) + Camera.AxisY * (v.Y + value.Y);
            Changed(false);
        }
    }

    /// <summary>The direction the scene is seen from; a 2D scene ignores it.</summary>
    public Viewpoint Viewpoint
    {
        get => mViewpoint;
        set
        {
            if (!Is3DProjection) return;
            mViewpoint = value;
            var (x, y) = value.Axes;
            Camera.SetAxes(x, y);
            ZoomExtents();
        }
    }

    /// <summary>The world rectangle visible in the viewport (a 2D view); setting it shows that rectangle.</summary>
    public Bound2 Bound2
    {
        get
        {
            var a = Camera.PixelToWorld(new Point2(0, Camera.Height));
            var b = Camera.PixelToWorld(new Point2(Camera.Width, 0));
            return new Bound2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }
        set => ZoomRegion(value);
    }

    /// <summary>Shows the whole scene with <paramref name="margin"/> (a fraction of its size) around it.</summary>
    public void ZoomExtents(double margin = 0.05)
    {
        if (mBound3.IsEmpty) return;
        Camera.Fit(Corners(mBound3), margin);
        Changed(true);
    }

    /// <summary>Shows world rectangle <paramref name="bound"/> with <paramref name="margin"/> (a fraction of its size) around it.</summary>
    public void ZoomRegion(Bound2 bound, double margin = 0)
    {
        if (bound.IsEmpty) return;
        Camera.Fit(Corners(new Bound3(bound.XMin, bound.YMin, 0, bound.XMax, bound.YMax, 0)), margin);
        Changed(true);
    }

    /// <summary>The viewport was resized: keeps the centre and the scale.</summary>
    public void Resize(double width, double height)
    {
        if (width < 1 || height < 1 || (width == Camera.Width && height == Camera.Height)) return;
        Camera.Width = width;
        Camera.Height = height;
        Changed(false);
    }

    /// <summary>The nearest VModel of type <typeparamref name="T"/> above <paramref name="vm"/> in the tree, or null.</summary>
    public T GetAncestorVM<T>(VModel vm) where T : VModel
    {
        var path = new List<VModel>();
        return Root != null && FindPath(Root, vm, path) ? path.OfType<T>().LastOrDefault(a => a != vm) : null;
    }

    /// <summary>Finds the path of VModels from at down to target, filling path; false if target is not below at.</summary>
    internal static bool FindPath(VModel at, VModel target, List<VModel> path)
    {
        if (path.Contains(at)) return false;
        path.Add(at);
        if (at == target) return true;
        foreach (var child in at.Children)
            if (FindPath(child, target, path)) return true;
        path.RemoveAt(path.Count - 1);
        return false;
    }

    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => mPCHandler += handler;
    public void PUnwatch(PropChangedHandler handler) => mPCHandler -= handler;
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

    private void Changed(bool zoom)
    {
        Camera.Depth = Math.Max(1e4, 10 * Diagonal(mBound3));
        if (zoom) PFire(EProp.Zoom);
        PFire(EProp.Xfm);
        Lux.Invalidate();
    }

    private double ExtentsScale()
    {
        var cam = new OrthoCamera { Width = Camera.Width, Height = Camera.Height };
        cam.SetAxes(Camera.AxisX, Camera.AxisY);
        cam.Fit(Corners(mBound3), 0.05);
        return cam.PixelsPerMM;
    }

    private static double Diagonal(Bound3 b) => b.IsEmpty ? 0 : b.Size.Length;

    private static IEnumerable<Point3> Corners(Bound3 b)
    {
        for (int i = 0; i < 8; ++i)
            yield return new Point3((i & 1) == 0 ? b.XMin : b.XMax, (i & 2) == 0 ? b.YMin : b.YMax, (i & 4) == 0 ? b.ZMin : b.ZMax);
    }

    private Bound2 mTotal2;
    private Bound3 mBound3;
    private Viewpoint mViewpoint = Viewpoint.Top;
    private PropChangedHandler mPCHandler;
}
