namespace Flux;

/// <summary>
/// Mouse input of the viewport. Handlers register for a combination of <see cref="EMouse"/> flags; each event
/// goes to the handlers, last registered first, until one sets <see cref="Handled"/>. Each handler gets the most
/// specific name of the event among those it registered (a left drag goes as <see cref="EMouse.Drag"/> to those
/// registered for Drag or Move). A handler registered during a press does not get that press's release, except a
/// drag operation (<see cref="DragOperation"/>): it ends with its button, which drops it.
/// The panel feeds events through <see cref="ButtonDown"/>, <see cref="MoveTo"/>...
/// </summary>
public static class GLMouse
{
    /// <summary>Calls <paramref name="handler"/> for the events in <paramref name="mask"/> (again: replaces the mask).</summary>
    public static void Register(Action<EMouse> handler, EMouse mask)
    {
        Unregister(handler);
        sHandlers.Add((handler, mask));
        if (sButton != 0) sNewInPress.Add(handler);
    }

    public static void Unregister(Action<EMouse> handler) => sHandlers.RemoveAll(a => a.Handler == handler);

    /// <summary>Set by a handler to stop the event going further.</summary>
    public static bool Handled { get; set; }

    /// <summary>The event being dispatched.</summary>
    public static EMouse Event { get; private set; }

    /// <summary>Mouse position in viewport pixels (y down).</summary>
    public static Point2 Pos { get; private set; }

    /// <summary>Mouse position in viewport pixels.</summary>
    public static NPoint2 PosPixel => new(Pos.X, Pos.Y);

    /// <summary>Mouse position in the world (XY plane).</summary>
    public static Point2 Pos2D => Lux.PixelToWorld(Pos);

    /// <summary>Where the last button went down, in pixels.</summary>
    public static Point2 DownPos { get; private set; }

    /// <summary>True while a button is held and the mouse went further than <see cref="DragThreshold"/> from <see cref="DownPos"/> (from after the drag's first event).</summary>
    public static bool IsDragging { get; private set; }

    /// <summary>Wheel turn of the last wheel event (120 a notch).</summary>
    public static int WheelDelta { get; private set; }

    /// <summary>Pixels the mouse must move with a button held before it drags.</summary>
    public const double DragThreshold = 4;

    //---------------------------------------------------------------- input from the panel

    public static void ButtonDown(bool right, Point2 pix)
    {
        Pos = DownPos = pix;
        sButton = right ? 2 : 1;
        sNewInPress.Clear();
        IsDragging = false;
        Dispatch(right ? EMouse.RightDown : EMouse.LeftDown);
    }

    public static void MoveTo(Point2 pix)
    {
        Pos = pix;
        bool start = sButton != 0 && !IsDragging && pix.DistTo(DownPos) > DragThreshold;
        if (sButton == 0) Dispatch(EMouse.Hover, EMouse.Move);
        else if (!IsDragging && !start) Dispatch(EMouse.Move);
        else Dispatch(sButton == 1 ? EMouse.Drag : EMouse.RightDrag, EMouse.Move);
        IsDragging |= start;                    // after the drag's first event: a panel picks what it starts on (ClampProxyGlob)
    }

    public static void ButtonUp(bool right, Point2 pix)
    {
        Pos = pix;
        bool dragged = IsDragging;
        sReleasing = true;
        if (right) Dispatch(EMouse.RightUp, EMouse.RLUp);
        else if (dragged) Dispatch(EMouse.DragEnd, EMouse.LeftUp, EMouse.RLUp);
        else Dispatch(EMouse.LeftUp, EMouse.RLUp);
        sButton = 0;
        IsDragging = false;
        if (!dragged) Dispatch(right ? EMouse.RightClick : EMouse.LeftClick);
        sReleasing = false;
        sNewInPress.Clear();
    }

    public static void DoubleClick(Point2 pix)
    {
        Pos = pix;
        Dispatch(EMouse.LeftDoubleClick);
    }

    public static void Wheel(int delta, Point2 pix)
    {
        Pos = pix;
        WheelDelta = delta;
        Dispatch(EMouse.Wheel);
    }

    public static void Leave()
    {
        sButton = 0;
        IsDragging = false;
        Dispatch(EMouse.Leave);
    }

    /// <summary>Gives the event to the handlers; <paramref name="names"/> are its names, most specific first.</summary>
    private static void Dispatch(params EMouse[] names)
    {
        Event = names[0];
        Handled = false;
        var handlers = sHandlers.ToArray();
        for (int i = handlers.Length - 1; i >= 0 && !Handled; --i)
        {
            var (handler, mask) = handlers[i];
            bool drag = handler.Target is DragOperation;
            if (!sHandlers.Contains(handlers[i]) || sReleasing && !drag && sNewInPress.Contains(handler)) continue;
            foreach (var name in names)
            {
                if ((mask & name) != 0)
                {
                    handler(Event == EMouse.Drag ? Event : name);
                    if (drag && name == EMouse.LeftUp) Unregister(handler);
                    break;
                }
            }
        }
        if (!Handled && Event == EMouse.LeftDown) Select();
    }

    /// <summary>Keys held with the mouse event (set by the panel).</summary>
    public static EModifiers Modifiers { get; set; }

    /// <summary>A press that no handler took selects what is under the mouse (Shift adds, Control toggles; one already
    /// selected, or one the selection filter maps to what a selected one maps to, keeps the selection, which a drag then
    /// moves), or tells <see cref="BHub.ClickOnEmptySpace"/> (else clears the selection).</summary>
    private static void Select()
    {
        var pick = Lux.Pick();
        if (pick?.VModel.Obj is object obj)
        {
            BHub.SelectionContainer = pick.XfmSrc;
            var filter = BHub.SelectionFilter ?? (a => a);
            if (Modifiers != EModifiers.None) BHub.SetSelection(obj, Modifiers);
            else BHub.Selection = BHub.SelectedObjects.Select(filter).Contains(filter(obj)) ? BHub.Selection : obj;
        }
        else if (BHub.ClickOnEmptySpace != null) BHub.ClickOnEmptySpace(Pos2D);
        else BHub.ClearSelection();
    }

    private static int sButton;
    private static bool sReleasing;
    /// <summary>Handlers registered during the current press</summary>
    private static readonly List<Action<EMouse>> sNewInPress = [];
    private static readonly List<(Action<EMouse> Handler, EMouse Mask)> sHandlers = [];
}
