namespace Geo;

/// <summary>A position in screen pixels.</summary>
public struct NPoint2
{
    public double X, Y;

    public NPoint2(double x, double y) { X = x; Y = y; }

    public override readonly string ToString() => $"({X}, {Y})";
}
