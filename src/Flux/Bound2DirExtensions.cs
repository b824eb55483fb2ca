namespace Flux;

/// <summary>Points of a bound by compass direction</summary>
public static class Bound2DirExtensions
{
    /// <summary>The corner, edge midpoint or centre of the bound in the direction (north = YMin, the top of a
    /// Y-down page)</summary>
    public static Point2 GetCorner(this Bound2 b, EDir9 dir)
    {
        int col = (int)dir % 3, row = (int)dir / 3;
        double x = col == 0 ? b.XMin : col == 1 ? (b.XMin + b.XMax) / 2 : b.XMax;
        double y = row == 0 ? b.YMin : row == 1 ? (b.YMin + b.YMax) / 2 : b.YMax;
        return new Point2(x, y);
    }
}
