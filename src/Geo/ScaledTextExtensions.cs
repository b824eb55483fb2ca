namespace Flux;

/// <summary>Short text of a length in the user's unit.</summary>
public static class ScaledTextExtensions
{
    /// <summary>The value times scale (the unit's factor, e.g. 1/25.4 for inches), as short text with at most decimals decimals.</summary>
    public static string ToS(this double a, double scale, int decimals) => (a * scale).ToS(decimals);
}
