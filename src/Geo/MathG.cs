/*
 * HalfPI is a quarter turn, pi / 2 radians.
 */
namespace Geo;

/// <summary>Angle constants</summary>
public static class MathG
{
    public const double HalfPI = Math.PI / 2;
}
