namespace Flux;

/// <summary>Angle constants for the drawing tools (radians).</summary>
public static class SDecimal
{
    /// <summary>Half a turn.</summary>
    public const double PI = Math.PI;
}
