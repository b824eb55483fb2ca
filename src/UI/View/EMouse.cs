namespace Flux;

/// <summary>
/// Mouse events of the viewport, as flags: <see cref="GLMouse.Register"/> takes a combination, a handler gets one
/// event at a time. Names from several generations of the program share the value of the event they mean.
/// </summary>
[Flags]
public enum EMouse
{
    None = 0,
    /// <summary>Left button pressed.</summary>
    LeftDown = 1 << 0, L_Down = LeftDown, LDown = LeftDown, _LDown = LeftDown, Down = LeftDown, Mouse1 = LeftDown,
    LeftButton = LeftDown, L_P = LeftDown, Left = LeftDown,
    /// <summary>Left button released.</summary>
    LeftUp = 1 << 1, L_Up = LeftUp, Up = LeftUp, _LUp = LeftUp, Leftup = LeftUp,
    /// <summary>Left button pressed and released without dragging.</summary>
    LeftClick = 1 << 2, Click = LeftClick, _LClick = LeftClick, Click1 = LeftClick, Edit = LeftClick,
    LeftDoubleClick = 1 << 3, DoubleClick = LeftDoubleClick, _LDoubleClick = LeftDoubleClick,
    /// <summary>Mouse moved with no button held.</summary>
    Hover = 1 << 4, Over = Hover, OverGeo = Hover, Moved = Hover,
    /// <summary>Mouse moved; a handler gets it when it did not ask for the more specific <see cref="Hover"/> or <see cref="RightDrag"/> (a left drag comes as <see cref="Drag"/>).</summary>
    Move = 1 << 5, Motion = Move, _Move = Move, Moving = Move, MoveC = Move, Mouse4 = Move,
    /// <summary>Mouse moved beyond the drag threshold with the left button held (to the handlers registered for it or for <see cref="Move"/>).</summary>
    Drag = 1 << 6, _LDrag = Drag, Drag1 = Drag, L_DG = Drag, L_DP = Drag,
    /// <summary>Left button released after a drag (before <see cref="LeftUp"/>).</summary>
    DragEnd = 1 << 7,
    RightDown = 1 << 8,
    RightUp = 1 << 9,
    /// <summary>Right button pressed and released without dragging (a plane picker's pick: <see cref="RDown"/> of the jaw panels).</summary>
    RightClick = 1 << 10, RDown = RightClick,
    RightDrag = 1 << 11,
    /// <summary>Either button released.</summary>
    RLUp = 1 << 12,
    Wheel = 1 << 13, Wheeling = Wheel,
    /// <summary>Mouse left the viewport.</summary>
    Leave = 1 << 14,
    SingleClicks = LeftClick | RightClick,
}
