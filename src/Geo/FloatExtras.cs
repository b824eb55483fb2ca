namespace Flux;

/// <summary>Float angle units and comparisons of magnitudes, as extension methods.</summary>
public static class FloatExtras
{
    /// <summary>Degrees to radians (staying in float).</summary>
    public static float D2R(this float deg) => deg * MathF.PI / 180;

    /// <summary>Are the two values equal in magnitude (sign ignored)?</summary>
    public static bool EQAbs(this double a, double b) => MiscExtensions1.EQAbs(a, b);
}
