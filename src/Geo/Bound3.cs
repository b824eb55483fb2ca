namespace Geo3D;

/// <summary>An axis-aligned box in 3D. Empty when XMin > XMax.</summary>
public struct Bound3
{
    public double XMin, YMin, ZMin, XMax, YMax, ZMax;

    /// <summary>Box spanning two corners, given in any order.</summary>
    public Bound3(double x0, double y0, double z0, double x1, double y1, double z1)
    {
        XMin = Math.Min(x0, x1); XMax = Math.Max(x0, x1);
        YMin = Math.Min(y0, y1); YMax = Math.Max(y0, y1);
        ZMin = Math.Min(z0, z1); ZMax = Math.Max(z0, z1);
    }

    /// <summary>Smallest box holding all the points (Empty if there are none).</summary>
    public Bound3(IEnumerable<Point3> pts)
    {
        this = Empty;
        foreach (var p in pts) {
            XMin = Math.Min(XMin, p.X); XMax = Math.Max(XMax, p.X);
            YMin = Math.Min(YMin, p.Y); YMax = Math.Max(YMax, p.Y);
            ZMin = Math.Min(ZMin, p.Z); ZMax = Math.Max(ZMax, p.Z);
        }
    }

    public static readonly Bound3 Empty = new() {
        XMin = double.MaxValue, YMin = double.MaxValue, ZMin = double.MaxValue,
        XMax = double.MinValue, YMax = double.MinValue, ZMax = double.MinValue,
    };

    public readonly bool IsEmpty => XMin > XMax;

    /// <summary>Extent along each axis (zero if empty).</summary>
    public readonly Vector3 Size => IsEmpty ? Vector3.Zero : new(XMax - XMin, YMax - YMin, ZMax - ZMin);

    /// <summary>The box's range along each axis.</summary>
    public readonly DRange XSpan => new(XMin, XMax);
    public readonly DRange YSpan => new(YMin, YMax);
    public readonly DRange ZSpan => new(ZMin, ZMax);

    /// <summary>Centre of the box.</summary>
    public readonly Point3 Midpoint => new((XMin + XMax) / 2, (YMin + YMax) / 2, (ZMin + ZMax) / 2);

    /// <summary>True if pt lies inside or on the box.</summary>
    public readonly bool Contains(Point3 pt)
        => pt.X >= XMin && pt.X <= XMax && pt.Y >= YMin && pt.Y <= YMax && pt.Z >= ZMin && pt.Z <= ZMax;

    /// <summary>Grows the box to hold the point.</summary>
    public void Union(Point3 p)
    {
        XMin = Math.Min(XMin, p.X); XMax = Math.Max(XMax, p.X);
        YMin = Math.Min(YMin, p.Y); YMax = Math.Max(YMax, p.Y);
        ZMin = Math.Min(ZMin, p.Z); ZMax = Math.Max(ZMax, p.Z);
    }

    /// <summary>Grows the box to hold the other box.</summary>
    public void Union(Bound3 b)
    {
        if (b.IsEmpty) return;
        Union(new Point3(b.XMin, b.YMin, b.ZMin)); Union(new Point3(b.XMax, b.YMax, b.ZMax));
    }

    public override readonly string ToString() => IsEmpty ? "Empty" : $"({XMin:0.###},{YMin:0.###},{ZMin:0.###})-({XMax:0.###},{YMax:0.###},{ZMax:0.###})";
}
