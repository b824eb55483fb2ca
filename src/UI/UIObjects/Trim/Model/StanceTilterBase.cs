namespace Flux;

/// <summary>The tilts a stance tilter offers (the other half is in Teltero/StanceTilter.cs): a tilter that does not
/// support one (see SupportsTiltAligned/SupportsTiltLateral) refuses it.</summary>
internal abstract partial class StanceTilterBase
{
    /// <summary>Tilts the stance at lie about the contour's lateral axis (leaning along the travel)</summary>
    public virtual void TiltAligned(double lie, double tilt)
        => throw new NotSupportedException($"{GetType().Name} does not tilt along the travel");

    /// <summary>Tilts the stance at lie about the travel direction (leaning sideways)</summary>
    public virtual void TiltLateral(double lie, double tilt)
        => throw new NotSupportedException($"{GetType().Name} does not tilt sideways");
}
