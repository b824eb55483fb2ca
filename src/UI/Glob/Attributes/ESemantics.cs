namespace Flux;

/// <summary>What a value means, so that panels and tables scale it to the current unit and show its legend.</summary>
public enum ESemantics
{
    /// <summary>A plain number: no scaling, no legend</summary>
    Generic,
    /// <summary>A length in mm</summary>
    Length,
    /// <summary>A length in mm along Y</summary>
    YLen,
    /// <summary>An area in mm²</summary>
    Area,
    /// <summary>A weight in kg</summary>
    Weight,
    /// <summary>A speed in mm/s</summary>
    Speed,
    /// <summary>A fraction, shown as a percentage</summary>
    Percent,
    /// <summary>An angle in radians, shown in degrees</summary>
    Value_Angle,
    Angle = Value_Angle,
    /// <summary>An angle already in degrees</summary>
    Rot,
    /// <summary>A time in seconds</summary>
    CSecs,
    /// <summary>A force in kN</summary>
    PointLoad,
    Force = PointLoad,
    /// <summary>A force per length in kN/m</summary>
    DistrLoad,
    /// <summary>An angular speed in degrees per second</summary>
    Value_AngVel,
}
