namespace Geo3D;

/// <summary>A closed interval of doubles [Min, Max]. Empty when Min > Max.</summary>
public struct DRange
{
    public double Min, Max;

    public DRange(double min, double max) { Min = min; Max = max; }

    /// <summary>Smallest range covering all the given ranges (Empty if none).</summary>
    public DRange(IEnumerable<DRange> ranges)
    {
        this = Empty;
        foreach (var r in ranges) {
            if (r.IsEmpty) continue;
            Min = Math.Min(Min, r.Min);
            Max = Math.Max(Max, r.Max);
        }
    }

    public static readonly DRange Empty = new(double.PositiveInfinity, double.NegativeInfinity);

    public readonly bool IsEmpty => !(Min <= Max);

    /// <summary>Max - Min (zero if empty).</summary>
    public readonly double Length => IsEmpty ? 0 : Max - Min;

    /// <summary>Middle value.</summary>
    public readonly double Mid => (Min + Max) / 2;

    public readonly bool Contains(double v) => v >= Min && v <= Max;

    /// <summary>True if the two ranges share more than an end point.</summary>
    public readonly bool Overlaps(DRange b) => !IsEmpty && !b.IsEmpty && Min < b.Max && b.Min < Max;

    /// <summary>The range shifted by d.</summary>
    public readonly DRange Translated(double d) => new(Min + d, Max + d);

    /// <summary>Removes the interval cut from every range of the list, splitting ranges it falls inside.</summary>
    public static void Subtract(List<DRange> list, DRange cut)
    {
        if (cut.IsEmpty) return;
        for (int i = list.Count - 1; i >= 0; i--) {
            DRange r = list[i];
            if (!r.Overlaps(cut)) continue;
            list.RemoveAt(i);
            if (cut.Max < r.Max) list.Insert(i, new DRange(cut.Max, r.Max));
            if (r.Min < cut.Min) list.Insert(i, new DRange(r.Min, cut.Min));
        }
    }

    public override readonly string ToString() => IsEmpty ? "Empty" : $"[{Min:0.###},{Max:0.###}]";
}
