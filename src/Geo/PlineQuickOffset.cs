namespace Geo;

/// <summary>A grown copy of a closed pline in one piece</summary>
public static class PlineQuickOffset
{
    /// <summary>The closed pline grown outward by dist (shrunk if negative): the largest loop of its offset, or a
    /// copy if nothing is left</summary>
    public static Pline QuickOffset(this Pline p, double dist)
    {
        double d = p.Winding == EWinding.CCW ? -dist : dist;                    // left of travel is inward for CCW
        return p.Offset(d).OrderByDescending(a => Math.Abs(a.Area)).FirstOrDefault() ?? p.Clone();
    }
}
