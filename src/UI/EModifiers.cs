namespace Flux;

/// <summary>The keys held while selecting: Shift adds to the selection, Control toggles.</summary>
[Flags]
public enum EModifiers
{
    None = 0,
    Shift = 1,
    ShiftPressed = Shift,
    Control = 2,
    CtrlPressed = Control,
}
