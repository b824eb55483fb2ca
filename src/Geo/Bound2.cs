using Flux;

namespace Geo;

/// <summary>An axis-aligned rectangle; <see cref="Empty"/> holds nothing and grows by <see cref="Union(Point2)"/>.</summary>
public partial struct Bound2
{
    public double XMin, YMin, XMax, YMax;

    public Bound2(double x0, double y0, double x1, double y1)
    {
        XMin = Math.Min(x0, x1); XMax = Math.Max(x0, x1); YMin = Math.Min(y0, y1); YMax = Math.Max(y0, y1);
    }

    public Bound2(Point2 a, Point2 b) : this(a.X, a.Y, b.X, b.Y) { }

    /// <summary>The rectangle from the origin to the size.</summary>
    public Bound2(Size2 size) : this(0, 0, size.X, size.Y) { }

    /// <summary>A copy (of a Bound2d, the older name).</summary>
    public Bound2(Bound2 b) { this = b; }

    public Bound2(IEnumerable<Point2> pts) { this = Empty; foreach (var p in pts) Union(p); }

    /// <summary>The bound of several bounds.</summary>
    public Bound2(IEnumerable<Bound2> bounds) { this = Empty; foreach (var b in bounds) Union(b); }

    public Bound2(IEnumerable<Pline> plines) { this = Empty; foreach (var p in plines) if (p != null) Union(p.Bound); }

    public static Bound2 Empty => new() { XMin = double.MaxValue, YMin = double.MaxValue, XMax = double.MinValue, YMax = double.MinValue };

    public readonly bool IsEmpty => XMin > XMax || YMin > YMax;

    public double Width { readonly get => IsEmpty ? 0 : XMax - XMin; set => XMax = XMin + value; }
    public double Height { readonly get => IsEmpty ? 0 : YMax - YMin; set => YMax = YMin + value; }
    public readonly double Area => Width * Height;
    public readonly double Diagonal => Math.Sqrt(Width * Width + Height * Height);
    public readonly Point2 Midpoint => new((XMin + XMax) / 2, (YMin + YMax) / 2);
    public readonly Point2 Center => Midpoint;

    /// <summary>Corner n: 0 bottom-left, 1 bottom-right, 2 top-right, 3 top-left (counter-clockwise).</summary>
    public readonly Point2 GetCorner(int n) => (n & 3) switch
    {
        0 => new(XMin, YMin),
        1 => new(XMax, YMin),
        2 => new(XMax, YMax),
        _ => new(XMin, YMax),
    };

    public void Union(Point2 p)
    {
        if (p.IsNil) return;
        XMin = Math.Min(XMin, p.X); XMax = Math.Max(XMax, p.X);
        YMin = Math.Min(YMin, p.Y); YMax = Math.Max(YMax, p.Y);
    }

    public void Union(Bound2 b)
    {
        if (b.IsEmpty) return;
        Union(new Point2(b.XMin, b.YMin)); Union(new Point2(b.XMax, b.YMax));
    }

    public readonly bool Contains(Point2 p) => p.X >= XMin && p.X <= XMax && p.Y >= YMin && p.Y <= YMax;

    /// <summary>True if b lies wholly inside this rectangle.</summary>
    public readonly bool Contains(Bound2 b) => !b.IsEmpty && b.XMin >= XMin && b.XMax <= XMax && b.YMin >= YMin && b.YMax <= YMax;

    /// <summary>True if p lies more than d outside the rectangle.</summary>
    public readonly bool FarFrom(Point2 p, double d) => IsEmpty || p.X < XMin - d || p.X > XMax + d || p.Y < YMin - d || p.Y > YMax + d;

    public readonly bool Intersects(Bound2 b)
        => !IsEmpty && !b.IsEmpty && b.XMin <= XMax && b.XMax >= XMin && b.YMin <= YMax && b.YMax >= YMin;

    public readonly Bound2 Translated(double dx, double dy)
        => IsEmpty ? this : new() { XMin = XMin + dx, XMax = XMax + dx, YMin = YMin + dy, YMax = YMax + dy };

    /// <summary>Grown by d on every side (shrunk if d is negative).</summary>
    public readonly Bound2 InflatedL(double d)
        => IsEmpty ? this : new() { XMin = XMin - d, XMax = XMax + d, YMin = YMin - d, YMax = YMax + d };

    /// <summary>Scaled by factor f about its midpoint.</summary>
    public readonly Bound2 InflatedF(double f) => InflatedF(f, Midpoint);

    /// <summary>Scaled by factor f about the point c.</summary>
    public readonly Bound2 InflatedF(double f, Point2 c)
        => IsEmpty ? this : new Bound2(c.X + (XMin - c.X) * f, c.Y + (YMin - c.Y) * f, c.X + (XMax - c.X) * f, c.Y + (YMax - c.Y) * f);

    /// <summary>The bound of the transformed corners.</summary>
    public static Bound2 operator *(Bound2 b, Matrix2 m)
    {
        if (b.IsEmpty || m == null) return b;
        var r = Empty;
        for (int i = 0; i < 4; i++) r.Union(b.GetCorner(i) * m);
        return r;
    }

    public override readonly string ToString() => IsEmpty ? "Empty" : $"[{XMin.ToS()}, {YMin.ToS()} .. {XMax.ToS()}, {YMax.ToS()}]";
}
