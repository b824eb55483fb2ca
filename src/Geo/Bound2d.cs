namespace Geo;

/// <summary>A plain axis-aligned rectangle with settable sides, used by the nesting views.</summary>
public struct Bound2d
{
    public double XMin { get; set; }
    public double YMin { get; set; }
    public double XMax { get; set; }
    public double YMax { get; set; }

    public static Bound2d Empty => new() { XMin = double.MaxValue, YMin = double.MaxValue, XMax = double.MinValue, YMax = double.MinValue };

    public readonly bool IsEmpty => XMin > XMax || YMin > YMax;

    public void Union(Bound2 b)
    {
        if (b.IsEmpty) return;
        XMin = Math.Min(XMin, b.XMin); YMin = Math.Min(YMin, b.YMin); XMax = Math.Max(XMax, b.XMax); YMax = Math.Max(YMax, b.YMax);
    }

    public static implicit operator Bound2(Bound2d b) => new(b);

    public readonly Bound2d Translated(double dx, double dy)
        => IsEmpty ? this : new() { XMin = XMin + dx, XMax = XMax + dx, YMin = YMin + dy, YMax = YMax + dy };
}
