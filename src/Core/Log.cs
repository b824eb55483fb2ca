namespace Flux;

/// <summary>Developer trace lines, printed as detail messages.</summary>
public static class Log
{
    /// <summary>Prints the line formatted with its arguments (string.Format rules).</summary>
    public static void OutL(string format, params object[] args) => FX.Out(EOut.Detail | EOut.Log, format, args);
}
