/*
 * Holds four edge distances of a rectangle, scales them all by one factor, and prints them in
 * left, bottom, right, top order, each rounded by ToS.
 */
using Flux;

namespace Geo;

/// <summary>Distances kept free inside the four edges of a rectangle.</summary>
public struct Margin2
{
    public double Left, Bottom, Right, Top;

    public Margin2(double left, double bottom, double right, double top) { Left = left; Bottom = bottom; Right = right; Top = top; }

    /// <summary>
    /// Each side is multiplied by f, so (1, 2, 3, 4) * 2 gives (2, 4, 6, 8).
    /// </summary>
    public static Margin2 operator *(Margin2 m, double f) => new(m.Left * f, m.Bottom * f, m.Right * f, m.Top * f);

    public readonly string ToS(int decimals = 3) => $"{Left.ToS(decimals)}, {Bottom.ToS(decimals)}, {Right.ToS(decimals)}, {Top.ToS(decimals)}";

    public override readonly string ToString() => ToS();
}
