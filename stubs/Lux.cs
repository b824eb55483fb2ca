// Renderer stand-in. The real program draws the viewport with an OpenGL renderer (Lux) that is not part of this
// repository. This stand-in keeps what the rest of the program relies on: the camera of the scene on display
// (pixel <-> world, rays, zooming, in Scene/OpenGL.OrthoCamera), a record of what each VModel draws in a frame
// (GLDraw.DrawList of Lux.Prim) and picking from that record. It renders nothing: the panel (LuxPanel) only
// repaints a blank surface. Split over Lux.cs, LuxPrim.cs, DrawList.cs, OrthoCamera.cs and GL.cs.
using GLDraw;
using Lux;

namespace Flux;

/// <summary>The renderer: draw calls used by <see cref="VModel.Draw"/>, the frame record, picking and the camera transforms.</summary>
public static class Lux
{
    //---------------------------------------------------------------- scene and viewport

    /// <summary>The scene on display; setting it shows the new tree and hides the old one.</summary>
    public static Scene UIScene
    {
        get => sScene;
        set
        {
            if (sScene == value) return;
            sScene?.Root?.Removed(0);
            sScene = value;
            if (value != null)
            {
                value.Resize(ViewportWidth, ViewportHeight);
                value.Root?.Added(0);
            }
            Invalidate();
        }
    }

    /// <summary>Viewport size in pixels.</summary>
    public static double ViewportWidth { get; private set; } = 800;
    public static double ViewportHeight { get; private set; } = 600;

    /// <summary>The viewport was resized.</summary>
    public static void SetViewport(double width, double height)
    {
        ViewportWidth = width;
        ViewportHeight = height;
        sScene?.Resize(width, height);
    }

    /// <summary>Asks for a new frame.</summary>
    public static void Invalidate()
    {
        sDirty = true;
        Repaint?.Invoke();
    }

    /// <summary>Set by the panel: repaints the surface.</summary>
    internal static Action Repaint;

    /// <summary>What the VModels drew in the last frame (drawn anew when something asked for a redraw).</summary>
    public static DrawList Frame
    {
        get
        {
            if (sDirty) Render(sFrame, false);
            return sFrame;
        }
    }

    //---------------------------------------------------------------- pen

    public static ELayer Layer { get; set; }
    public static Color32 Color { get; set; }
    public static ELType Linetype { get; set; }
    public static EMood Mood { get; set; }
    /// <summary>True while drawn shapes only mask (stencil) what is behind them.</summary>
    public static bool ColorStencil { get; set; }
    /// <summary>False inside <see cref="LuxNoHLR"/>: lines show through the model.</summary>
    public static bool HiddenLineRemoval { get; set; } = true;
    public static EShading Shading { get; set; } = EShading.Face;

    /// <summary>True while a tool runs: <see cref="Pick"/> finds nothing.</summary>
    public static bool DisablePick { get; set; }

    /// <summary>Tests put here the object that the next pick dialog takes without asking.</summary>
    public static object TestPickObject { get; set; }

    //---------------------------------------------------------------- draw calls

    public static void Draw(EDraw kind, IEnumerable<Point2> pts) => Draw(kind, pts?.Select(To3));
    public static void Draw(EDraw kind, params Point2[] pts) => Draw(kind, pts?.Select(To3));
    public static void Draw(EDraw kind, params Point3[] pts) => Draw(kind, (IEnumerable<Point3>)pts);
    public static void Draw(EDraw kind, IEnumerable<Point3f> pts) => Draw(kind, pts?.Select(a => new Point3(a.X, a.Y, a.Z)));

    /// <summary>Draws points, lines or shapes through <paramref name="pts"/> as <paramref name="kind"/> says.</summary>
    public static void Draw(EDraw kind, IEnumerable<Point3> pts)
    {
        if (pts == null) return;
        var list = pts.ToList();
        if (list.Count == 0) return;
        switch (kind)
        {
            case EDraw.Point or EDraw.Dots or EDraw.Nodes or EDraw.Vertex:
                Add(EPrim.Points, list, kind, pixels: 3);
                break;
            case EDraw.Lines or EDraw.LineList or EDraw.LineSegments or EDraw.Segment or EDraw.Edges or EDraw.DashedLines
              or EDraw.DualLines or EDraw.Arrows or EDraw.Plines or EDraw.PolylineList:
                Add(EPrim.Lines, list, kind);
                break;
            case EDraw.IsoLines:
                Add(EPrim.Lines, list.Skip(1).SelectMany(p => new[] { list[0], p }).ToList(), kind);
                break;
            case EDraw.LineLoop or EDraw.Polygon:
                Add(EPrim.Loop, list, kind);
                break;
            case EDraw.Quads:
                var tris = new List<int>();
                for (int i = 0; i + 3 < list.Count; i += 4)
                    tris.AddRange([i, i + 1, i + 2, i, i + 2, i + 3]);
                Add(EPrim.Triangles, list, kind).Tris = [.. tris];
                break;
            case EDraw.Bezier4LinesStrip:
                for (int i = 0; i + 3 < list.Count; i += 4)
                    Add(EPrim.Strip, Bezier(list[i], list[i + 1], list[i + 2], list[i + 3]), kind);
                break;
            default:
                Add(EPrim.Strip, list, kind);
                break;
        }
    }

    /// <summary>Draws a pline, arcs as short chords.</summary>
    public static void DrawPline(Pline pline)
    {
        if (pline == null) return;
        Add(pline.IsClosed ? EPrim.Loop : EPrim.Strip, Discretize(pline), EDraw.Pline).Pline = pline;
    }

    /// <summary>Fills a closed pline at height <paramref name="z"/>.</summary>
    public static void FillPline(Pline pline, double z = 0)
    {
        if (pline == null) return;
        Add(EPrim.Fill, Discretize(pline, z), EDraw.Polygon).Pline = pline;
    }

    public static void DrawRectangle(Bound2 b)
        => Add(EPrim.Loop, [new(b.XMin, b.YMin, 0), new(b.XMax, b.YMin, 0), new(b.XMax, b.YMax, 0), new(b.XMin, b.YMax, 0)], EDraw.LineLoop);

    /// <summary>Draws a pline with an arrow head of <paramref name="headSize"/> at its end.</summary>
    public static void DrawArrow(Pline pline, double headSize)
    {
        if (pline == null) return;
        DrawPline(pline);
        var pts = Discretize(pline);
        if (pts.Count < 2) return;
        var tip = pts[^1];
        var back = pts[^2];
        double ang = Math.Atan2(tip.Y - back.Y, tip.X - back.X);
        Add(EPrim.Strip, [Head(tip, ang + 2.7, headSize), tip, Head(tip, ang - 2.7, headSize)], EDraw.Arrow);
    }

    /// <summary>Draws an arrow of <paramref name="pixels"/> screen size ending at <paramref name="pt"/>, pointing at <paramref name="angle"/>.</summary>
    public static void DrawCosmeticArrow(Point2 pt, double angle, double pixels, float maxSize = float.MaxValue)
    {
        double len = Math.Min(pixels, maxSize) / Math.Max(UIScene?.PixelsPerMM ?? 1, 1e-9);
        var tip = To3(pt);
        var tail = Head(tip, angle + Math.PI, len);
        Add(EPrim.Strip, [tail, tip], EDraw.Arrow);
        Add(EPrim.Strip, [Head(tip, angle + 2.7, len / 3), tip, Head(tip, angle - 2.7, len / 3)], EDraw.Arrow);
    }

    /// <summary>Draws symbol <paramref name="kind"/> of <paramref name="size"/> in the plane of <paramref name="cs"/>.</summary>
    public static void DrawMarker(EMarker2D kind, CoordSystem cs, double size, bool atTop = true)
    {
        Point3 P(double u, double v) => cs.Org + cs.VecX * (u * size) + cs.VecY * (v * size);
        List<Point3> Ring(double r) => [.. Enumerable.Range(0, 24).Select(i => P(r * Math.Cos(i * Math.PI / 12), r * Math.Sin(i * Math.PI / 12)))];
        switch (kind)
        {
            case EMarker2D.Plus or EMarker2D.Plus0 or EMarker2D.Add:
                Add(EPrim.Lines, [P(-1, 0), P(1, 0), P(0, -1), P(0, 1)], EDraw.Lines);
                break;
            case EMarker2D.Cross or EMarker2D.CrossMark or EMarker2D.AngleCross:
                Add(EPrim.Lines, [P(-1, -1), P(1, 1), P(-1, 1), P(1, -1)], EDraw.Lines);
                break;
            case EMarker2D.Minus:
                Add(EPrim.Lines, [P(-1, 0), P(1, 0)], EDraw.Lines);
                break;
            case EMarker2D.Diamond:
                Add(EPrim.Loop, [P(1, 0), P(0, 1), P(-1, 0), P(0, -1)], EDraw.LineLoop);
                break;
            case EMarker2D.FilledSquare:
                Add(EPrim.Fill, [P(-1, -1), P(1, -1), P(1, 1), P(-1, 1)], EDraw.Polygon);
                break;
            case EMarker2D.CheckMark:
                Add(EPrim.Strip, [P(-1, 0), P(-0.3, -0.8), P(1, 1)], EDraw.LineStrip);
                break;
            case EMarker2D.Down:
                Add(EPrim.Loop, [P(-1, 1), P(1, 1), P(0, -1)], EDraw.LineLoop);
                break;
            case EMarker2D.AlignLeft or EMarker2D.AlignCenter or EMarker2D.AlignRight:
                double x = kind == EMarker2D.AlignLeft ? -1 : kind == EMarker2D.AlignRight ? 1 : 0;
                Add(EPrim.Lines, [P(x, -1), P(x, 1), P(-1, 0.5), P(1, 0.5), P(-0.6, -0.5), P(0.6, -0.5)], EDraw.Lines);
                break;
            default:   // the round ones
                Add(EPrim.Loop, Ring(1), EDraw.LineLoop);
                if (kind is EMarker2D.CircleH or EMarker2D.Observer)
                    Add(EPrim.Lines, [P(-1, 0), P(1, 0)], EDraw.Lines);
                break;
        }
    }

    public static void DrawPointMarker(Point2 pt, float pixels, float maxSize = float.MaxValue, EPointMarker2D kind = EPointMarker2D.Plus)
        => DrawPointMarker(To3(pt), pixels, maxSize, kind);

    /// <summary>Draws a screen-sized symbol of <paramref name="pixels"/> at <paramref name="pt"/>.</summary>
    public static void DrawPointMarker(Point3 pt, float pixels, float maxSize = float.MaxValue, EPointMarker2D kind = EPointMarker2D.Plus)
        => Add(EPrim.Points, [pt], EDraw.Point, pixels: Math.Min(pixels, maxSize) / 2);

    public static void DrawBillboardCircle(Point2 pt, double pixels) => DrawBillboardCircle(To3(pt), pixels);

    /// <summary>Draws a disc of <paramref name="pixels"/> radius facing the eye.</summary>
    public static void DrawBillboardCircle(Point3 pt, double pixels) => Add(EPrim.Disc, [pt], EDraw.Point, pixels: pixels);

    public static void DrawBillboardText(string text, Point2 pt, double pixels) => DrawBillboardText(text, To3(pt), default, pixels);
    public static void DrawBillboardText(string text, Point3 pt, double pixels) => DrawBillboardText(text, pt, default, pixels);

    /// <summary>Draws text of <paramref name="pixels"/> height facing the eye, moved by <paramref name="offset"/> pixels.</summary>
    public static void DrawBillboardText(string text, Point3 pt, NPoint2 offset, double pixels)
    {
        if (string.IsNullOrEmpty(text)) return;
        Add(EPrim.Text, [pt], EDraw.Point, pixels: pixels / 2).Text = text;
    }

    /// <summary>Draws a solid box.</summary>
    public static void DrawBox(Bound3 b)
    {
        var pts = new List<Point3>();
        for (int i = 0; i < 8; ++i)
            pts.Add(new((i & 1) == 0 ? b.XMin : b.XMax, (i & 2) == 0 ? b.YMin : b.YMax, (i & 4) == 0 ? b.ZMin : b.ZMax));
        int[] faces = [0, 1, 3, 2, 4, 5, 7, 6, 0, 1, 5, 4, 2, 3, 7, 6, 0, 2, 6, 4, 1, 3, 7, 5];
        var tris = new List<int>();
        for (int f = 0; f < 24; f += 4)
            tris.AddRange([faces[f], faces[f + 1], faces[f + 2], faces[f], faces[f + 2], faces[f + 3]]);
        Add(EPrim.Triangles, pts, EDraw.Quads).Tris = [.. tris];
    }

    /// <summary>Draws a triangle mesh.</summary>
    public static void DrawMesh(Mesh3 mesh)
    {
        if (mesh == null || mesh.Pts.Count == 0) return;
        Add(EPrim.Triangles, mesh.Pts, EDraw.Polygon).Tris = [.. mesh.Tris];
    }

    /// <summary>Draws a spline as lines of about two pixels.</summary>
    public static void DrawSpline(Spline2 spline)
    {
        if (spline == null) return;
        DrawPline(spline.DiscretizeToLines(2 / Math.Max(UIScene?.PixelsPerMM ?? 1, 1e-9)));
    }

    //---------------------------------------------------------------- picking and camera

    /// <summary>What is under the mouse: a triangle hit by the mouse ray (3D) before the nearest line or point within a few pixels (2D); null if nothing or <see cref="DisablePick"/>.</summary>
    public static PickData Pick()
    {
        if (DisablePick || sScene == null) return null;
        return Pick(GLMouse.Pos);
    }

    /// <summary>What is under pixel <paramref name="pix"/>.</summary>
    public static PickData Pick(Point2 pix)
    {
        if (DisablePick || sScene == null) return null;
        var cam = sScene.Camera;
        if (!sScene.Is3DProjection && sScene.Picker2D?.Invoke(cam.PixelToWorld(pix)) is VModel vm)
        {
            var w = cam.PixelToWorld(pix);
            return MakePick(vm, new Point3(w.X, w.Y, 0), null);
        }
        Render(sPickFrame, true);
        var prim = sPickFrame.RayPick(cam.GetRay(pix), out var hit)
                ?? sPickFrame.Pick2D(cam.WorldToPixel, pix, PickTolerance, out hit);
        return prim == null ? null : MakePick(prim.VM, hit, prim.Pline);
    }

    /// <summary>Pick distance in pixels.</summary>
    public const double PickTolerance = 6;

    /// <summary>The world point (in the XY plane) under viewport pixel <paramref name="pix"/>.</summary>
    public static Point2 PixelToWorld(Point2 pix) => Camera.PixelToWorld(pix);

    /// <summary>The viewport pixel where world point <paramref name="pt"/> shows.</summary>
    public static Point2 WorldToPixel(Point2 pt) => Camera.WorldToPixel(To3(pt));
    public static Point2 WorldToPixel(Point3 pt) => Camera.WorldToPixel(pt);

    /// <summary>The ray under the mouse, from the eye side into the scene.</summary>
    public static Line3 GetRay()
    {
        return Camera.GetRay(GLMouse.Pos);
    }

    /// <summary>The VModel on display that draws <paramref name="obj"/>, or null.</summary>
    public static VModel FindVMByObj(object obj)
    {
        if (obj == null || sScene?.Root == null) return null;
        var stack = new Stack<VModel>();
        stack.Push(sScene.Root);
        var seen = new HashSet<VModel>();
        while (stack.Count > 0)
        {
            var vm = stack.Pop();
            if (!seen.Add(vm)) continue;
            if (Equals(vm.Obj, obj)) return vm;
            foreach (var child in vm.Children) stack.Push(child);
        }
        return null;
    }

    //---------------------------------------------------------------- continuous rendering

    /// <summary>Calls <paramref name="frame"/> with the seconds elapsed, once per frame, until <see cref="StopContinuousRender"/>.</summary>
    public static void StartContinuousRender(Action<double> frame)
    {
        if (!sAnimators.Contains(frame)) sAnimators.Add(frame);
        sClock.Restart();
        AnimationChanged?.Invoke();
    }

    public static void StopContinuousRender(Action<double> frame)
    {
        sAnimators.Remove(frame);
        AnimationChanged?.Invoke();
    }

    /// <summary>True while some caller renders continuously.</summary>
    public static bool ContinuousRendering => sAnimators.Count > 0;

    /// <summary>Set by the panel: starts or stops its frame timer when <see cref="ContinuousRendering"/> changes.</summary>
    internal static Action AnimationChanged;

    /// <summary>One frame of continuous rendering (called by the panel's timer).</summary>
    internal static void Tick()
    {
        double dt = sClock.Elapsed.TotalSeconds;
        sClock.Restart();
        foreach (var frame in sAnimators.ToList()) frame(dt);
        Invalidate();
    }

    //---------------------------------------------------------------- recording

    /// <summary>Draws the scene tree into <paramref name="list"/>.</summary>
    private static void Render(DrawList list, bool picking)
    {
        list.Prims.Clear();
        sXfmOf.Clear();
        if (!picking) sDirty = false;
        if (sScene?.Root == null) return;
        sList = list;
        OpenGL.GL.IsPicking = picking;
        var pen = (Layer, Color, Linetype, Mood, ColorStencil);
        try
        {
            Walk(sScene.Root, [], null, []);
        }
        finally
        {
            OpenGL.GL.IsPicking = false;
            sList = null;
            sVM = null;
            (Layer, Color, Linetype, Mood, ColorStencil) = pen;
        }
    }

    private static void Walk(VModel vm, List<Matrix3> xfms, XfmVModel src, HashSet<VModel> path)
    {
        if (!path.Add(vm)) return;
        var x = vm.GetXFM();
        if (x != null && !x.IsIdentity) xfms = [.. xfms, x];
        sXfmOf[vm] = (xfms, src);
        sXfms = xfms;
        sVM = vm;
        Layer = ELayer.Default;
        Linetype = ELType.Solid;
        Mood = vm.Mood;
        ColorStencil = false;
        vm.Draw();
        if (vm is XfmVModel xvm) src = xvm;
        foreach (var child in vm.Children)
            Walk(child, xfms, src, path);
        path.Remove(vm);
    }

    private static Prim Add(EPrim kind, List<Point3> pts, EDraw draw, double pixels = 0)
    {
        var prim = new Prim {
            Kind = kind, Pts = [.. pts.Select(ToWorld)], VM = sVM, Layer = Layer, Color = Color, Linetype = Linetype,
            Mood = Mood, PixelRadius = pixels, Draw = draw
        };
        sList?.Prims.Add(prim);
        return prim;
    }

    private static Point3 ToWorld(Point3 p)
    {
        for (int i = sXfms.Count - 1; i >= 0; --i) p = sXfms[i].Apply(p);
        return p;
    }

    private static PickData MakePick(VModel vm, Point3 world, Pline pline)
    {
        var (xfms, src) = sXfmOf.TryGetValue(vm, out var info) ? info : ([], null);
        var local = world;
        foreach (var m in xfms) local = m.GetInverse().Apply(local);
        return new PickData { VModel = vm, PtWorld = world, PtLocal = local, XfmSrc = src, Pline = pline };
    }

    private static List<Point3> Discretize(Pline pline, double z = 0)
    {
        var pts = new List<Point3>();
        foreach (var seg in pline.Segs)
        {
            if (pts.Count == 0) pts.Add(new(seg.A.X, seg.A.Y, z));
            if (seg.IsCurved)
            {
                int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(seg.AngularSpan) / (Math.PI / 36)));
                for (int i = 1; i <= n; ++i)
                {
                    var p = seg.GetPointAt((double)i / n);
                    pts.Add(new(p.X, p.Y, z));
                }
            }
            else pts.Add(new(seg.B.X, seg.B.Y, z));
        }
        if (pline.IsClosed && pts.Count > 1 && pts[0].EQ(pts[^1])) pts.RemoveAt(pts.Count - 1);
        return pts;
    }

    private static List<Point3> Bezier(Point3 a, Point3 b, Point3 c, Point3 d)
    {
        var pts = new List<Point3>();
        for (int i = 0; i <= 16; ++i)
        {
            double t = i / 16.0, u = 1 - t;
            pts.Add(new(
                u * u * u * a.X + 3 * u * u * t * b.X + 3 * u * t * t * c.X + t * t * t * d.X,
                u * u * u * a.Y + 3 * u * u * t * b.Y + 3 * u * t * t * c.Y + t * t * t * d.Y,
                u * u * u * a.Z + 3 * u * u * t * b.Z + 3 * u * t * t * c.Z + t * t * t * d.Z));
        }
        return pts;
    }

    private static Point3 Head(Point3 tip, double ang, double len) => new(tip.X + len * Math.Cos(ang), tip.Y + len * Math.Sin(ang), tip.Z);
    private static Point3 To3(Point2 p) => new(p.X, p.Y, 0);

    private static global::OpenGL.OrthoCamera Camera => sScene?.Camera ?? sDefaultCamera;

    private static Scene sScene;
    private static bool sDirty = true;
    private static readonly DrawList sFrame = new(), sPickFrame = new();
    private static DrawList sList;
    private static VModel sVM;
    private static List<Matrix3> sXfms = [];
    private static readonly Dictionary<VModel, (List<Matrix3>, XfmVModel)> sXfmOf = [];
    private static readonly global::OpenGL.OrthoCamera sDefaultCamera = new();
    private static readonly List<Action<double>> sAnimators = [];
    private static readonly System.Diagnostics.Stopwatch sClock = new();
}
