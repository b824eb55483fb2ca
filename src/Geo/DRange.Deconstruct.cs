namespace Geo3D;

public static class DRangeExtensions
{
    /// <summary>var (min, max) = range</summary>
    public static void Deconstruct(this DRange r, out double min, out double max) { min = r.Min; max = r.Max; }

    /// <summary>The value moved by d (plain addition, as callers write x.Add(d))</summary>
    public static double Add(this double x, double d) => x + d;

    /// <summary>The absolute value</summary>
    public static double Abs(this double x) => Math.Abs(x);
}
