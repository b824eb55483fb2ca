namespace Geo;

/// <summary>Short forms of Pline queries.</summary>
public static class PlineExtras
{
    /// <summary>The point of the pline nearest to pt.</summary>
    public static Point2 GetClosestPoint(this Pline p, Point2 pt) => p.GetClosestPoint(pt, out _);
}
