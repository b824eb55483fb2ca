namespace Flux;

/// <summary>Angle limits of the entity panels' angle boxes.</summary>
public static class Angle
{
    /// <summary>A full turn, 2 pi.</summary>
    public const double DoublePI = 2 * Math.PI;
}
