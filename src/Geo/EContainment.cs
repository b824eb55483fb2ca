namespace Geo;

/// <summary>Where a point lies with respect to a closed pline: No (0), Yes (1, inside) or On (2, on the
/// boundary). A value type rather than an enum so that callers may also compare it with those numbers.</summary>
public readonly struct EContainment : IEquatable<EContainment>
{
    readonly int mValue;
    EContainment(int v) => mValue = v;

    public static readonly EContainment No = new(0), Yes = new(1), On = new(2);

    public static implicit operator int(EContainment c) => c.mValue;
    public static bool operator ==(EContainment a, EContainment b) => a.mValue == b.mValue;
    public static bool operator !=(EContainment a, EContainment b) => a.mValue != b.mValue;
    public bool Equals(EContainment b) => mValue == b.mValue;
    public override bool Equals(object obj) => obj is EContainment c && Equals(c);
    public override int GetHashCode() => mValue;
    public override string ToString() => mValue switch { 1 => "Yes", 2 => "On", _ => "No" };
}
