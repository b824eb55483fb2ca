namespace Flux;

/// <summary>Base of the attributes that say what a member's value means ([Length], [Angle]...); panels read
/// <see cref="Value"/> to scale the value to the current unit (UI.GetScale) and to show its legend.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public abstract class SemanticsAttribute : Attribute
{
    protected SemanticsAttribute(ESemantics value) => Value = value;

    /// <summary>The meaning of the value</summary>
    public ESemantics Value { get; }
}

/// <summary>A length in mm (shown in the current unit)</summary>
public sealed class LengthAttribute : SemanticsAttribute
{
    public LengthAttribute() : base(ESemantics.Length) { }
    /// <summary>A length that may not exceed <paramref name="max"/></summary>
    public LengthAttribute(float max) : this() => Max = max;

    /// <summary>Largest value allowed (NaN: no limit)</summary>
    public float Max { get; } = float.NaN;
}

/// <summary>A coordinate in mm (scaled as a length)</summary>
public sealed class PositionAttribute() : SemanticsAttribute(ESemantics.Length);

/// <summary>An angle in radians, shown in degrees</summary>
public sealed class AngleAttribute() : SemanticsAttribute(ESemantics.Value_Angle);

/// <summary>An angle already in degrees</summary>
public sealed class DegreeAttribute() : SemanticsAttribute(ESemantics.Rot);

/// <summary>A speed in mm/s</summary>
public sealed class SpeedAttribute() : SemanticsAttribute(ESemantics.Speed);

/// <summary>An angular speed in degrees per second</summary>
public sealed class AngularSpeedAttribute() : SemanticsAttribute(ESemantics.Value_AngVel);

/// <summary>A fraction shown as a percentage</summary>
public sealed class PercentAttribute() : SemanticsAttribute(ESemantics.Percent);

/// <summary>A weight in kg</summary>
public sealed class WeightAttribute() : SemanticsAttribute(ESemantics.Weight);

/// <summary>An area in mm²</summary>
public sealed class AreaAttribute() : SemanticsAttribute(ESemantics.Area);

/// <summary>A time in seconds</summary>
public sealed class TimeAttribute() : SemanticsAttribute(ESemantics.CSecs);

/// <summary>A force in kN</summary>
public sealed class ForceAttribute() : SemanticsAttribute(ESemantics.PointLoad);

/// <summary>A force per length in kN/m</summary>
public sealed class LinearForceAttribute() : SemanticsAttribute(ESemantics.DistrLoad);
