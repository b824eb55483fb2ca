namespace Geo;

public partial struct Segment
{
    /// <summary>Tangent direction (radians) at the middle of the segment (the slope of a line).</summary>
    public readonly double GetSlopeAt() => GetSlopeAt(0.5);
}
