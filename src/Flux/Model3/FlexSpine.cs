namespace Flux;

/// <summary>The bend of an <see cref="E3Flex"/>: inner radius, bend angle (radians, 0 = flat), K-factor and
/// thickness; allowance and deduction follow from them by <see cref="BendRule"/>.</summary>
public class FlexSpine(double radius, double angle, double kFactor, double thickness)
{
    public double Radius { get; set; } = radius;
    public double Angle { get; set; } = angle;
    public double KFactor { get; set; } = kFactor;
    public double Thickness { get; set; } = thickness;

    /// <summary>The length of the neutral fibre: the flat width of the bend.</summary>
    public double Allowance => BendRule.Allowance(Angle, Radius, Thickness, KFactor);

    public double Deduction => BendRule.Deduction(Angle, Radius, Thickness, KFactor);
}
