namespace Flux;

/// <summary>How a document (part, job, layout) is saved to its FX file.</summary>
[Flags]
public enum ESaveFX
{
    None = 0,
    /// <summary>Save as a diagnostic file, with the diagnostic information</summary>
    Diagnostic = 1,
    Diag = Diagnostic,
    DiagInfo = Diagnostic,
}
