/*
 * Tests the view layer through its static state: Lux's viewport, camera and picking, GLMouse's
 * dispatch of presses, moves and releases to registered handlers, the Undo stack, and BHub's
 * selection. Show installs a scene at an 800 x 600 pixel viewport; each test then draws through
 * TestVM callbacks and reads the results back from Lux. Handlers, callbacks and the selection are
 * static, so each test removes what it registered in a finally block, and the class runs as one so
 * no two tests share them at once.
 */
using Geo;
using Geo3D;

namespace Flux.Tests;

// Lux, GLMouse and Undo are static: these tests share them, so they run one at a time (one class).
public class ViewTests
{
    /// <summary>A VModel drawing what the test gives it.</summary>
    class TestVM(Action draw, object obj = null) : VModel(obj)
    {
        /// <summary>
        /// The callback runs each time the scene draws this model, which is how each test places
        /// its lines, nodes and meshes.
        /// </summary>
        public override void Draw() => draw();
    }

    /// <summary>
    /// UIScene is cleared before the resize and set after it, so the new scene is sized while no
    /// scene is current and then becomes the one Lux picks from.
    /// </summary>
    internal static Scene Show(Scene scene)
    {
        Lux.SetViewport(800, 600);
        Lux.UIScene = null;
        scene.Resize(800, 600);
        Lux.UIScene = scene;
        return scene;
    }

    /// <summary>
    /// Absolute tolerance: passes when exp and act differ by less than eps.
    /// </summary>
    static void Near(double exp, double act, double eps = 1e-6) => Assert.True(Math.Abs(exp - act) < eps, $"expected {exp}, got {act}");

    [Fact]
    public void CameraMapsPixelsAndWorldAndZooms()
    {
        var scene = Show(new Scene(new TestVM(() => { }), new Bound2(0, 0, 100, 50)));
        scene.ZoomExtents(0);
        // 800 / 100 = 8 and 600 / 50 = 12 pixels per mm; the smaller one is taken so the whole
        // bound fits.
        Near(8, scene.PixelsPerMM);                          // 800/100 and 600/50: the width limits
        var pix = Lux.WorldToPixel(new Point2(0, 0));
        // At 8 px/mm the 50 mm height fills 400 of 600 pixels, centred with 100 px above and
        // below, so world y = 0 lands at pixel 600 - 100 = 500.
        Near(0, pix.X); Near(500, pix.Y);                     // y grows downwards
        var back = Lux.PixelToWorld(new Point2(123, 456));
        var again = Lux.WorldToPixel(back);
        Near(123, again.X); Near(456, again.Y);

        scene.ZoomRegion(new Bound2(10, 10, 20, 20));
        // The 10 x 10 region gives 800 / 10 = 80 and 600 / 10 = 60; the smaller is taken, so the
        // view spans 800 / 60 = 13.3 mm across, centred on x = 15.
        Near(60, scene.PixelsPerMM);                          // the height limits now
        var b = scene.Bound2;
        Near(10, b.YMin); Near(20, b.YMax); Near(15, (b.XMin + b.XMax) / 2);
        // Zoom-extents over 100 mm plus the margin gives 800 / 110 = 7.27 px/mm, so ZoomFactor is
        // expected to be 60 / 7.27 = 8.25.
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

        // One primitive for the translated line and one for the dot; the group lists placed first,
        // so Prims[0] is the line.
        Assert.Equal(2, Lux.Frame.Prims.Count);
        Assert.Equal(100, Lux.Frame.Prims[0].Pts[0].X);     // recorded in world coordinates

        var at = Lux.WorldToPixel(new Point2(104, 0));
        GLMouse.MoveTo(new Point2(at.X, at.Y + 4));          // 4 px off the line
        var pick = Lux.Pick();
        Assert.Same(line, pick.VModel);
        Assert.Same(placed, pick.XfmSrc);
        // The hit at world x = 104 minus the 100 mm translation gives 4 in the line's own
        // coordinates.
        Near(4, pick.PtLocal.X, 1e-3);                        // back in the line's own coordinates

        GLMouse.MoveTo(new Point2(at.X, at.Y + 20));
        // 20 px off the line is past the pick tolerance, which lies somewhere between 4 and 20 px.
        Assert.Null(Lux.Pick());

        // The scene is 4 px/mm (800 / 200 against 600 / 100), so 0.4 mm from the dot is 1.6 px;
        // the line sits near x = 100 and is far away.
        var nearDot = Lux.WorldToPixel(new Point2(5, 1.6));
        Assert.Same(dot, Lux.Pick(nearDot).VModel);

        Lux.DisablePick = true;
        // DisablePick is static, so it is reset at once to keep the later picks working.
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

        // The ray to this point also meets the low square at z = 0; the pick is expected to return
        // the high square and the exact point on it.
        var target = new Point3(6, 4, 5);
        var pix = Lux.WorldToPixel(target);
        var pick = Lux.Pick(pix);
        Assert.Same(high, pick.VModel);
        Assert.True(pick.PtWorld.EQ(target, 1e-6), $"hit {pick.PtWorld}");

        GLMouse.MoveTo(pix);
        var ray = Lux.GetRay();
        var dir = (ray.End - ray.Start).Normalized();
        var off = target - ray.Start;
        // The target's distance from the ray line, found by removing the part of off along dir.
        Assert.True((off - dir * off.Dot(dir)).Length < 1e-6);   // the ray passes through the point shown

        Assert.Null(Lux.Pick(Lux.WorldToPixel(new Point3(30, 30, 0))));
    }

    class IntSite : IUndoSite
    {
        public int Value;
        /// <summary>
        /// IntSite never writes Done or Undone itself; the test expects Undo to keep them.
        /// </summary>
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
        // Setting the site captures the first state, which is the entry with the empty
        // description.
        Undo.Site = site;                                    // the first state
        site.Value = 2; Undo.Mark("two");
        Undo.Mark("nothing changed");                        // no step
        using (new Undo.Frame("three and four"))
        {
            site.Value = 3; Undo.Mark("three");
            site.Value = 4; Undo.Mark("four");
        }
        // The two marks inside the frame collapse into a single step named after the frame.
        Assert.Equal(["", "two", "three and four"], site.Done.Select(a => a.Description));

        // The first revert undoes the whole frame, 4 back to 2; the second goes to 1, and the
        // third fails at the first state.
        Assert.True(Undo.Revert());
        Assert.Equal(2, site.Value);
        Assert.True(Undo.Revert());
        Assert.Equal(1, site.Value);
        Assert.False(Undo.Revert());
        Assert.True(Undo.Redo());
        Assert.Equal(2, site.Value);

        site.Value = 7; Undo.Mark("seven");                  // a new step drops what was undone
        Assert.False(Undo.Redo());
        // Trace: "nothing changed" and the two marks inside the frame raise no event of their own,
        // while the frame's step raises one Mark.
        Assert.Equal([Undo.EUndoEvent.Mark, Undo.EUndoEvent.Mark, Undo.EUndoEvent.Undo, Undo.EUndoEvent.Undo,
                      Undo.EUndoEvent.Redo, Undo.EUndoEvent.Mark], events);

        Undo.Events -= events.Add;
        // Disposing the site clears Undo.Site and empties the site's Done list.
        Undo.Dispose(site);
        Assert.Null(Undo.Site);
        Assert.Empty(site.Done);
    }

    [Fact]
    public void MouseGoesByFlagsUntilHandled()
    {
        var got = new List<(char, EMouse)>();
        // A stops further handlers only on LeftDown, so later events still reach every handler
        // that asked for them.
        void A(EMouse em) { got.Add(('A', em)); GLMouse.Handled = em == EMouse.LeftDown; }
        void B(EMouse em) => got.Add(('B', em));
        GLMouse.Register(A, EMouse.L_Down | EMouse.Drag | EMouse.L_Up);
        GLMouse.Register(B, EMouse.Motion | EMouse.LeftDown | EMouse.Click);
        try
        {
            GLMouse.ButtonDown(false, new Point2(10, 10));   // B first (last registered), then A handles it
            GLMouse.MoveTo(new Point2(12, 10));              // within the drag threshold: a plain move
            Assert.False(GLMouse.IsDragging);
            GLMouse.MoveTo(new Point2(30, 10));              // a drag: A asked for Drag, B for Motion: both get Drag
            Assert.True(GLMouse.IsDragging);
            GLMouse.ButtonUp(false, new Point2(30, 10));     // no click after a drag
            Assert.False(GLMouse.IsDragging);
            GLMouse.ButtonDown(false, new Point2(5, 5));
            GLMouse.ButtonUp(false, new Point2(5, 5));       // a click
            // Trace: the press goes to B then A; the small move goes only to B as Move; the drag
            // goes to both; the release goes only to A, which asked for L_Up; the second press and
            // release reach B, A, then A's LeftUp and B's LeftClick.
            Assert.Equal([('B', EMouse.LeftDown), ('A', EMouse.LeftDown), ('B', EMouse.Move), ('B', EMouse.Drag),
                          ('A', EMouse.Drag), ('A', EMouse.LeftUp), ('B', EMouse.LeftDown), ('A', EMouse.LeftDown),
                          ('A', EMouse.LeftUp), ('B', EMouse.LeftClick)], got);
            Assert.Equal(new Point2(5, 5), GLMouse.DownPos);
        }
        finally
        {
            // Handlers are static registrations; removing them keeps them from seeing other tests'
            // mouse events.
            GLMouse.Unregister(A);
            GLMouse.Unregister(B);
        }
    }

    /// <summary>A window drag as the selectors make it (RectSelector2D's own base reaches KeyNotify, WPF): what it finished with</summary>
    class Window(List<(Window, Point3)> done) : DragInPlane(new PlaneDef(Point3.Zero, new Vector3(0, 0, 1)))
    {
        protected override void Action(EAct act) { if (act == EAct.Finish) done.Add((this, Pt)); }
    }

    [Fact]
    public void MouseEndsEachDragWithItsButtonAndKeepsAClicksReleaseFromWhatTheClickStarted()
    {
        Show(new Scene(new TestVM(() => { }), new Bound2(0, 0, 100, 100))).ZoomExtents(0);
        Point2 Pix(double x, double y) => Lux.WorldToPixel(new Point2(x, y));
        var done = new List<(Window, Point3)>();
        var windows = new List<Window>();
        // Each press on empty space starts a new Window; both drags are expected to finish their
        // own window with their own release point.
        BHub.ClickOnEmptySpace = _ => windows.Add(new Window(done));    // as DwgAgent/DwgPick start a window selection
        try
        {
            foreach (var (a, b) in new[] { (Pix(10, 10), Pix(40, 40)), (Pix(60, 60), Pix(90, 80)) })
            {
                GLMouse.ButtonDown(false, a);
                GLMouse.MoveTo(b);
                GLMouse.ButtonUp(false, b);
            }
            Assert.Equal(2, windows.Count);                                  // the second window selection is its own
            Assert.Equal([windows[0], windows[1]], done.Select(a => a.Item1));
            // The release pixels map back to world (40, 40) and (90, 80) on the z = 0 plane the
            // windows drag in.
            Assert.True(done[0].Item2.EQ(new Point3(40, 40, 0), 1e-6) && done[1].Item2.EQ(new Point3(90, 80, 0), 1e-6));
        }
        finally { BHub.ClickOnEmptySpace = null; }

        // A mover started by a press (PlacementGlob.StartMoving) follows the mouse and ends on the next release, not its own
        var got = new List<EMouse>();
        void Mover(EMouse em) => got.Add(em);
        // Mover is registered while the first press is being handled; the release of that same
        // press is expected not to reach it, so got starts with Move.
        void Starter(EMouse em) => GLMouse.Register(Mover, EMouse.Motion | EMouse.RLUp | EMouse.Click);
        GLMouse.Register(Starter, EMouse.LeftDown);
        try
        {
            GLMouse.ButtonDown(false, Pix(50, 50));
            GLMouse.ButtonUp(false, Pix(50, 50));
            // Starter is removed so the second press does not register Mover again.
            GLMouse.Unregister(Starter);
            GLMouse.MoveTo(Pix(55, 50));
            GLMouse.ButtonDown(false, Pix(55, 50));
            GLMouse.ButtonUp(false, Pix(55, 50));
            // Mover has no press flag, so the second press gives it nothing; its release gives
            // RLUp and then LeftClick.
            Assert.Equal([EMouse.Move, EMouse.RLUp, EMouse.LeftClick], got);
        }
        finally { GLMouse.Unregister(Starter); GLMouse.Unregister(Mover); }
    }

    [Fact]
    public void PressSelectsWhatIsUnder_KeepingASelectionItIsIn_AndMarksWhatIsSelected()
    {
        var a = new E2Pline(Pline.MakeLine(new Point2(0, 0), new Point2(40, 0)));
        var b = new E2Pline(Pline.MakeLine(new Point2(0, 50), new Point2(40, 50)));
        var vms = new[] { a, b }.Select(e => new TestVM(() => Lux.DrawPline(e.Pline), e)).ToList<VModel>();
        Show(new Scene(new GroupVModel("root", vms), new Bound2(-10, -10, 50, 60))).ZoomExtents(0);
        void Click(Entity2 e, EModifiers mods = EModifiers.None)
        {
            // Without an entity the press goes to (20, 25), midway between the lines at y = 0 and
            // y = 50, which is empty space.
            var pix = e == null ? Lux.WorldToPixel(new Point2(20, 25)) : Lux.WorldToPixel(e.Bound.Center);
            GLMouse.Modifiers = mods;
            GLMouse.ButtonDown(false, pix);
            GLMouse.ButtonUp(false, pix);
            GLMouse.Modifiers = EModifiers.None;
        }
        try
        {
            BHub.Selection = new[] { a, b };                                  // select all
            Click(a);                                                         // a press on one of them keeps both (a drag moves both)
            // With several items selected, Selection is a List<object>; with one it is the item
            // itself, and with none it is null.
            Assert.Equal(2, ((List<object>)BHub.Selection).Count);
            Assert.True(a.IsSelected && b.IsSelected);
            Click(b, EModifiers.Control);                                     // Control toggles it out
            Assert.Same(a, BHub.Selection);
            Assert.True(a.IsSelected && !b.IsSelected);
            Click(b);
            Assert.True(!a.IsSelected && b.IsSelected);
            Click(null);                                                      // empty space
            Assert.Null(BHub.Selection);
            Assert.False(b.IsSelected);
        }
        finally { BHub.ClearSelection(); }
    }
}
