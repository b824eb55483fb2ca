namespace Flux;

/// <summary>The dialogs that Hub.RunDialog opens for a document.</summary>
public enum EDlg
{
    /// <summary>Material and thickness of a part or job</summary>
    Material,
    /// <summary>The bend tools of a setup's machine</summary>
    Tool,
    /// <summary>The tools of a bend setup</summary>
    SetupTools,
    /// <summary>The check of a part's bending setup</summary>
    Check,
}
