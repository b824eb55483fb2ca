namespace Geo;

/// <summary>Tolerances shared by the 2D types.</summary>
internal static class GeoTol
{
    /// <summary>Default tolerance for coincidence of points and lengths (mm).</summary>
    public const double Eps = 1e-6;

    /// <summary>Default tolerance for angles (radians).</summary>
    public const double AngEps = 1e-9;
}
