using Flux;

namespace Geo;

/// <summary>A width (X) and height (Y).</summary>
public struct Size2
{
    public double X, Y;

    public Size2(double x, double y) { X = x; Y = y; }

    public static Size2 operator *(Size2 s, double f) => new(s.X * f, s.Y * f);

    /// <summary>"X x Y" with the given number of decimals.</summary>
    public readonly string ToS(int decimals = 3) => $"{X.ToS(decimals)} x {Y.ToS(decimals)}";

    public override readonly string ToString() => ToS();
}
