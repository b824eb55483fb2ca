namespace Flux;

/// <summary>Angle units of float numbers (staying in float).</summary>
public static class FloatAngleExtensions
{
    /// <summary>Degrees to radians.</summary>
    public static float D2R(this float deg) => deg * MathF.PI / 180;
}
