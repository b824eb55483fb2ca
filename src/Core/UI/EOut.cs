namespace Flux;

/// <summary>The kind of a message given to FX.Out and MConsole.Print. The low three bits are the kind (Info, Detail,
/// Warning, Error, Success); Status, Caption, Log and Code are flags that may be added to a kind (Status|Warning).</summary>
[Flags]
public enum EOut
{
    /// <summary>A plain message</summary>
    Info = 0,
    Info2 = Info,
    Normal = Info,
    General = Info,
    Message = Info,
    Display = Info,
    Document = Info,
    Outline = Info,
    SendToOutput = Info,
    Temp = Info,
    /// <summary>Shown to developers only</summary>
    Detail = 1,
    Talsarel = Detail,
    /// <summary>Something the user should look at; cleared when the context changes</summary>
    Warning = 2,
    Warn = Warning,
    Yellow = Warning,
    Orange = Warning,
    Current = Warning,
    /// <summary>Something failed; cleared when the context changes</summary>
    Error = 3,
    Err = Error,
    Red = Error,
    HasError = Error,
    Fatal = Error,
    Failure = Error,
    /// <summary>Something completed well</summary>
    Success = 4,
    Green = Success,
    Happy = Success,

    /// <summary>Flag: also a prompt or state shown on the status line</summary>
    Status = 8,
    Prompt = Status,
    Pmr = Status,
    MessageLine = Status,
    /// <summary>Flag: a heading</summary>
    Caption = 16,
    /// <summary>Flag: also written to the log</summary>
    Log = 32,
    /// <summary>Flag: a message of the code generator</summary>
    Code = 64,
}
