namespace Flux;

/// <summary>Step of a <see cref="MouseDragger"/>. Names from several generations share the value of the step they mean.</summary>
public enum EAct
{
    /// <summary>The drag begins (first move after the press).</summary>
    Start, Init = Start, _Prepare = Start,
    /// <summary>The mouse moved.</summary>
    Move, Drag = Move, Next = Move, Delta = Move, _Move = Move,
    /// <summary>The button was released: apply.</summary>
    Finish, Commit = Finish, _Release = Finish,
    /// <summary>Escape or lost capture: undo the feedback.</summary>
    Cancel, Exit = Cancel, Clear = Cancel, _Abort = Cancel,
}
