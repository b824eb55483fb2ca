using System.Globalization;

namespace Flux;

/// <summary>Comparisons with tolerance, angle units, rounding and short text of double and float numbers.</summary>
public static class FloatExtensions
{
    /// <summary>Default tolerance of EQ and IsZero.</summary>
    public const double Epsilon = 1e-6;

    public static bool EQ(this double a, double b, double eps = Epsilon) => Math.Abs(a - b) <= eps;
    public static bool EQ(this float a, double b, double eps = Epsilon) => Math.Abs(a - b) <= eps;
    public static bool IsZero(this double a, double eps = Epsilon) => Math.Abs(a) <= eps;
    public static bool IsZero(this float a, double eps = Epsilon) => Math.Abs(a) <= eps;

    /// <summary>True if the two values differ (two NaNs count as equal).</summary>
    public static bool AnDiff(this double a, double b) => !(a == b || (double.IsNaN(a) && double.IsNaN(b)));

    /// <summary>Degrees to radians.</summary>
    public static double D2R(this double deg) => deg * Math.PI / 180;

    /// <summary>Radians to degrees.</summary>
    public static double R2D(this double rad) => rad * 180 / Math.PI;

    /// <summary>The angle brought into -pi (excluded) .. pi.</summary>
    public static double NormalizeAngle(this double a) => Geo.NormalizeAngle(a);

    /// <summary>True if a lies between lo and hi (inclusive, in either order).</summary>
    public static bool Between(this double a, double lo, double hi) => lo <= hi ? a >= lo && a <= hi : a >= hi && a <= lo;

    public static double Clamp(this double a, double lo, double hi) => a < lo ? lo : a > hi ? hi : a;

    /// <summary>Clamped to 0..1.</summary>
    public static double Clamp(this double a) => a.Clamp(0, 1);

    /// <summary>The value that lies this fraction of the way from a to b.</summary>
    public static double Along(this double t, double a, double b) => a + t * (b - a);

    /// <summary>The fraction of the way from a to b at which this value lies (the inverse of Along; 0 when a == b).</summary>
    public static double LieOn(this double x, double a, double b) => a == b ? 0 : (x - a) / (b - a);

    /// <summary>Rounded to the nearest whole number.</summary>
    public static int RoundN(this double a) => (int)Math.Round(a, MidpointRounding.AwayFromZero);

    public static double Round(this double a, int decimals = 0) => Math.Round(a, decimals, MidpointRounding.AwayFromZero);

    /// <summary>Rounds to the nearest multiple of step.</summary>
    public static double Round(this double a, double step) => Math.Round(a / step, MidpointRounding.AwayFromZero) * step;

    public static bool IsNaN(this double a) => double.IsNaN(a);

    /// <summary>Short invariant text: at most the given decimals, trailing zeros dropped.</summary>
    public static string ToS(this double a, int decimals = 3)
    {
        if (double.IsNaN(a)) return "NaN";
        var s = Math.Round(a, Math.Clamp(decimals, 0, 15), MidpointRounding.AwayFromZero).ToString("0." + new string('#', Math.Clamp(decimals, 0, 15)), CultureInfo.InvariantCulture);
        return s == "-0" ? "0" : s;
    }

    public static string ToS(this float a, int decimals = 3) => ((double)a).ToS(decimals);

    /// <summary>A size as short text: "XxY" (each as ToS does).</summary>
    public static string ToS(this Vector2 v, int decimals = 3) => $"{v.X.ToS(decimals)}x{v.Y.ToS(decimals)}";
}
