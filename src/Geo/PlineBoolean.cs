using Clipper2Lib;

namespace Geo;

/// <summary>Union, intersection and subtraction of closed plines. The polygon work is done by Clipper2 on the
/// plines with their arcs flattened (within <see cref="ArcTol"/>), so results are made of lines.</summary>
public static class PlineBoolean
{
    public enum EOp { Union, Intersection, Subtraction }

    /// <summary>Largest distance of a flattened arc from the true arc (mm).</summary>
    public const double ArcTol = 0.005;

    /// <summary>Decimal places kept by the polygon clipper.</summary>
    const int Precision = 6;

    /// <summary>The operation on closed plines: union of all; intersection of all; the first minus all others.
    /// Outer results run counter-clockwise, holes clockwise.</summary>
    public static IEnumerable<Pline> DoOperation(EOp op, IEnumerable<Pline> plines)
    {
        var list = plines.Where(p => p != null && p.IsClosed && p.Count > 0).ToList();
        if (list.Count == 0) return [];
        PathsD res;
        switch (op)
        {
            case EOp.Union:
                res = Clipper.Union(ToPaths(list), new PathsD(), FillRule.NonZero, Precision);
                break;
            case EOp.Intersection:
                res = ToPaths(list.Take(1));
                foreach (var p in list.Skip(1)) res = Clipper.Intersect(res, ToPaths([p]), FillRule.NonZero, Precision);
                break;
            default:
                res = Clipper.Difference(ToPaths(list.Take(1)), ToPaths(list.Skip(1)), FillRule.NonZero, Precision);
                break;
        }
        return FromPaths(res);
    }

    /// <summary>Each pline as a counter-clockwise polygon (so that NonZero filling adds them up).</summary>
    internal static PathsD ToPaths(IEnumerable<Pline> plines)
    {
        var paths = new PathsD();
        foreach (var pl in plines)
        {
            var pts = pl.Discretize(ArcTol);
            if (pl.Winding == EWinding.CW) pts.Reverse();
            var path = new PathD(pts.Count);
            foreach (var p in pts) path.Add(new PointD(p.X, p.Y));
            paths.Add(path);
        }
        return paths;
    }

    internal static IEnumerable<Pline> FromPaths(PathsD paths)
    {
        foreach (var path in paths)
        {
            if (path.Count < 3) continue;
            var pl = new Pline(path.Select(p => new Point2(p.x, p.y))).Close().Cleanup(true, 1e-9);
            pl.IsOuter = pl.Winding == EWinding.CCW;
            yield return pl;
        }
    }
}
