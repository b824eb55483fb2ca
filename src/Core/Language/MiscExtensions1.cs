namespace Flux;

/// <summary>Number comparisons that older panels call as MiscExtensions1.EQ(a, b)</summary>
public static class MiscExtensions1
{
    /// <summary>True if a and b are equal within the default tolerance</summary>
    public static bool EQ(double a, double b) => a.EQ(b);

    /// <summary>True if a and b have equal magnitudes within the default tolerance</summary>
    public static bool EQAbs(double a, double b) => Math.Abs(a).EQ(Math.Abs(b));
}
