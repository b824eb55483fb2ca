namespace Flux;

/// <summary>Angle constants.</summary>
public static class MathExtensions
{
    public const double HALF_π = Math.PI / 2;

    /// <summary>A full turn, 2 pi.</summary>
    public const double TAU = 2 * Math.PI;

    /// <summary>A quarter turn, pi / 2.</summary>
    public const double PiHalf = Math.PI / 2;

    /// <summary>A quarter turn, pi / 2.</summary>
    public const double PI2 = Math.PI / 2;
}
