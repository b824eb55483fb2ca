namespace Flux;

/// <summary>The limits and spin step of a number setting; a setting of several numbers (size, margin) takes one
/// per number, in order.</summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public sealed class RangeAttribute(double min, double max, double step) : Attribute
{
    public double Min { get; } = min;
    public double Max { get; } = max;
    public double Step { get; } = step;
}

/// <summary>The decimals a number setting is shown with.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DecimalAttribute(int decimals) : Attribute
{
    public int Decimals { get; } = decimals;
}
