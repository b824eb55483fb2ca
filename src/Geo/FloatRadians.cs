namespace Flux;

/// <summary>Radians to degrees of a float angle (a float does not take double's extensions)</summary>
public static class FloatRadians
{
    public static double R2D(this float rad) => rad * 180.0 / Math.PI;
}
