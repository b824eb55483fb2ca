namespace Flux;

/// <summary>Line type of a pen.</summary>
public enum ELType
{
    None = -1,
    Solid, Continuous = Solid, Line = Solid, Normal = Solid,
    Dotted,
    Dashed, Dashed0 = Dashed,
    DashDot,
    DashDot2,
    Dash,
    Dash2,
    DashDot3,
    DashDot4,
    LongDashed,
    Roadway,
    /// <summary>Number of line types.</summary>
    Size
}
