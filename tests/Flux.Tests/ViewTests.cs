using Geo;
using Geo3D;

namespace Flux.Tests;

// Lux, GLMouse and Undo are static: these tests share them, so they run one at a time (one class).
public class ViewTests
{
    /// <summary>A VModel drawing what the test gives it.</summary>
    class TestVM(Action draw) : VModel(null)
    {
        public override void Draw() => draw();
    }

    static Scene Show(Scene scene)
    {
        Lux.SetViewport(800, 600);
        Lux.UIScene = null;
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        return scene;
    }

    static void Near(double exp, double act, double eps = 1e-6) => Assert.True(Math.Abs(exp - act) < eps, $"expected {exp}, got {act}");

    [Fact]
    public void CameraMapsPixelsAndWorldAndZooms()
    {
        var scene = Show(new Scene(new TestVM(() => { }), new Bound2(0, 0, 100, 50)));
        scene.ZoomExtents(0);
        Near(8, scene.PixelsPerMM);                          // 800/100 and 600/50: the width limits
        var pix = Lux.WorldToPixel(new Point2(0, 0));
        Near(0, pix.X); Near(500, pix.Y);                     // y grows downwards
        var back = Lux.PixelToWorld(new Point2(123, 456));
        var again = Lux.WorldToPixel(back);
        Near(123, again.X); Near(456, again.Y);

        scene.ZoomRegion(new Bound2(10, 10, 20, 20));
        Near(60, scene.PixelsPerMM);                          // the height limits now
        var b = scene.Bound2;
        Near(10, b.YMin); Near(20, b.YMax); Near(15, (b.XMin + b.XMax) / 2);
        Near(1, scene.ZoomFactor / (60 / (800 / 110.0)), 1e-9);   // relative to zoom-extents with its 5% margin
    }

    [Fact]
    public void Picks2DTheNearestPrimitiveWithinTolerance()
    {
        var line = new TestVM(() => Lux.Draw(EDraw.Line, new Point2(0, 0), new Point2(10, 0)));
        var dot = new TestVM(() => Lux.Draw(EDraw.Nodes, new Point2(5, 2)));
        var placed = new XfmVModel("", Matrix3.Translation(new Vector3(100, 0, 0)), line);
        var scene = Show(new Scene(new GroupVModel("root", [placed, dot]), new Bound2(0, -50, 200, 50)));
        scene.ZoomExtents(0);

        Assert.Equal(2, Lux.Frame.Prims.Count);
        Assert.Equal(100, Lux.Frame.Prims[0].Pts[0].X);     // recorded in world coordinates

        var at = Lux.WorldToPixel(new Point2(104, 0));
        GLMouse.MoveTo(new Point2(at.X, at.Y + 4));          // 4 px off the line
        var pick = Lux.Pick();
        Assert.Same(line, pick.VModel);
        Assert.Same(placed, pick.XfmSrc);
        Near(4, pick.PtLocal.X, 1e-3);                        // back in the line's own coordinates

        GLMouse.MoveTo(new Point2(at.X, at.Y + 20));
        Assert.Null(Lux.Pick());

        var nearDot = Lux.WorldToPixel(new Point2(5, 1.6));
        Assert.Same(dot, Lux.Pick(nearDot).VModel);

        Lux.DisablePick = true;
        Assert.Null(Lux.Pick(nearDot));
        Lux.DisablePick = false;
    }

    [Fact]
    public void Picks3DTheNearestTriangleOnTheRay()
    {
        static Mesh3 Square(double z)
        {
            var m = new Mesh3();
            m.Pts.AddRange([new(0, 0, z), new(10, 0, z), new(10, 10, z), new(0, 10, z)]);
            m.Tris.AddRange([0, 1, 2, 0, 2, 3]);
            return m;
        }
        var low = new TestVM(() => Lux.DrawMesh(Square(0)));
        var high = new TestVM(() => Lux.DrawMesh(Square(5)));
        var scene = Show(new Scene(new GroupVModel("root", [low, high]), new Bound3(0, 0, 0, 10, 10, 5)));
        Assert.True(scene.Is3DProjection);

        var target = new Point3(6, 4, 5);
        var pix = Lux.WorldToPixel(target);
        var pick = Lux.Pick(pix);
        Assert.Same(high, pick.VModel);
        Assert.True(pick.PtWorld.EQ(target, 1e-6), $"hit {pick.PtWorld}");

        GLMouse.MoveTo(pix);
        var ray = Lux.GetRay();
        var dir = (ray.End - ray.Start).Normalized();
        var off = target - ray.Start;
        Assert.True((off - dir * off.Dot(dir)).Length < 1e-6);   // the ray passes through the point shown

        Assert.Null(Lux.Pick(Lux.WorldToPixel(new Point3(30, 30, 0))));
    }

    class IntSite : IUndoSite
    {
        public int Value;
        public List<IUndoSnapshot> Done { get; } = [];
        public List<IUndoSnapshot> Undone { get; } = [];
        public IUndoSnapshot Capture(IUndoSnapshot basis, string description, object param)
            => basis is Snap s && s.Value == Value ? null : new Snap(this, Value, description);
        public void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical) => Value = ((Snap)snapshot).Value;
    }

    record Snap(IUndoSite Site, int Value, string Description) : IUndoSnapshot;

    [Fact]
    public void UndoFramesMarksAndRestores()
    {
        var site = new IntSite { Value = 1 };
        var events = new List<Undo.EUndoEvent>();
        Undo.Events += events.Add;
        Undo.Site = site;                                    // the first state
        site.Value = 2; Undo.Mark("two");
        Undo.Mark("nothing changed");                        // no step
        using (new Undo.Frame("three and four"))
        {
            site.Value = 3; Undo.Mark("three");
            site.Value = 4; Undo.Mark("four");
        }
        Assert.Equal(["", "two", "three and four"], site.Done.Select(a => a.Description));

        Assert.True(Undo.Revert());
        Assert.Equal(2, site.Value);
        Assert.True(Undo.Revert());
        Assert.Equal(1, site.Value);
        Assert.False(Undo.Revert());
        Assert.True(Undo.Redo());
        Assert.Equal(2, site.Value);

        site.Value = 7; Undo.Mark("seven");                  // a new step drops what was undone
        Assert.False(Undo.Redo());
        Assert.Equal([Undo.EUndoEvent.Mark, Undo.EUndoEvent.Mark, Undo.EUndoEvent.Undo, Undo.EUndoEvent.Undo,
                      Undo.EUndoEvent.Redo, Undo.EUndoEvent.Mark], events);

        Undo.Events -= events.Add;
        Undo.Dispose(site);
        Assert.Null(Undo.Site);
        Assert.Empty(site.Done);
    }

    [Fact]
    public void MouseGoesByFlagsUntilHandled()
    {
        var got = new List<(char, EMouse)>();
        void A(EMouse em) { got.Add(('A', em)); GLMouse.Handled = em == EMouse.LeftDown; }
        void B(EMouse em) => got.Add(('B', em));
        GLMouse.Register(A, EMouse.L_Down | EMouse.Drag | EMouse.L_Up);
        GLMouse.Register(B, EMouse.Motion | EMouse.LeftDown | EMouse.Click);
        try
        {
            GLMouse.ButtonDown(false, new Point2(10, 10));   // B first (last registered), then A handles it
            GLMouse.MoveTo(new Point2(12, 10));              // within the drag threshold: a plain move
            Assert.False(GLMouse.IsDragging);
            GLMouse.MoveTo(new Point2(30, 10));              // a drag: A asked for Drag, B only for Motion
            Assert.True(GLMouse.IsDragging);
            GLMouse.ButtonUp(false, new Point2(30, 10));     // no click after a drag
            Assert.False(GLMouse.IsDragging);
            GLMouse.ButtonDown(false, new Point2(5, 5));
            GLMouse.ButtonUp(false, new Point2(5, 5));       // a click
            Assert.Equal([('B', EMouse.LeftDown), ('A', EMouse.LeftDown), ('B', EMouse.Move), ('B', EMouse.Move),
                          ('A', EMouse.Drag), ('A', EMouse.LeftUp), ('B', EMouse.LeftDown), ('A', EMouse.LeftDown),
                          ('A', EMouse.LeftUp), ('B', EMouse.LeftClick)], got);
            Assert.Equal(new Point2(5, 5), GLMouse.DownPos);
        }
        finally
        {
            GLMouse.Unregister(A);
            GLMouse.Unregister(B);
        }
    }
}
