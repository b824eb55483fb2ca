namespace Flux;

/// <summary>Ranges, parity, wrapping and angle units of whole numbers.</summary>
public static class IntExtensions
{
    /// <summary>Degrees to radians.</summary>
    public static double D2R(this int deg) => deg * Math.PI / 180;

    public static bool EQ(this int a, double b, double eps = FloatExtensions.Epsilon) => Math.Abs(a - b) <= eps;
    public static bool IsZero(this int a) => a == 0;

    /// <summary>True if a lies between lo and hi (inclusive).</summary>
    public static bool Between(this int a, int lo, int hi) => a >= lo && a <= hi;

    public static int Clamp(this int a, int lo, int hi) => a < lo ? lo : a > hi ? hi : a;
    public static bool IsOdd(this int a) => (a & 1) != 0;
    public static bool IsEven(this int a) => (a & 1) == 0;

    /// <summary>The index moved by delta and wrapped round into 0..count-1.</summary>
    public static int Wrap(this int a, int count, int delta = 0) => count <= 0 ? 0 : (((a + delta) % count) + count) % count;

    /// <summary>Text with an explicit sign ("+3", "-2", "0").</summary>
    public static string WithSign(this int a) => a > 0 ? "+" + a : a.ToString();

    /// <summary>0, 1, ..., n-1.</summary>
    public static IEnumerable<int> Generate(this int n) => Enumerable.Range(0, Math.Max(0, n));

    /// <summary>f(0), f(1), ..., f(n-1).</summary>
    public static IEnumerable<T> Generate<T>(this int n, Func<int, T> f) => Generate(n).Select(f);
}
