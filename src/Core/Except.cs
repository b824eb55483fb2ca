namespace Flux;

/// <summary>Reports code paths that should not be reached: thrown while testing, printed as errors in use.</summary>
public static class Except
{
    /// <summary>A coding error: the numbered check failed for the given details.</summary>
    public static void CodingError(int id, params object[] details)
    {
        var text = $"Coding error {id}: {string.Join(", ", details.Select(a => a ?? "null"))}";
        if (BA.Testing) throw new InvalidOperationException(text);
        FX.Out(EOut.Error, text);
    }

    /// <summary>A case the code does not handle yet was met (reported once per caller).</summary>
    public static void Incomplete([System.Runtime.CompilerServices.CallerMemberName] string caller = "",
        [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        var text = $"Incomplete: {caller} at {Path.GetFileName(file)}:{line}";
        if (BA.Testing) throw new NotSupportedException(text);
        Debug.WarnOnce(text);
    }
}
