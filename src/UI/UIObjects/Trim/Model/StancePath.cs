namespace Flux;

/// <summary>The stances along a trim contour, in cutting order; a lie (0..1) is a place along it by arc length.</summary>
public class StancePath
{
    public StancePath(IEnumerable<Stance> stances)
    {
        mStances = stances.ToList();
        mLies = ComputeLies(mStances.Select(a => a.Point).ToList());
    }

    /// <summary>How far along the path (lie) a tilt made at one place fades out either way</summary>
    public const double TiltSpread = 0.1;

    public IReadOnlyList<Stance> Stances => mStances;

    /// <summary>The lies of the points (arc length over total; all 0 for a path of no length)</summary>
    public static double[] ComputeLies(IReadOnlyList<Point3> pts)
    {
        var lies = new double[pts.Count];
        for (int i = 1; i < pts.Count; i++) lies[i] = lies[i - 1] + pts[i - 1].DistTo(pts[i]);
        double total = pts.Count > 0 ? lies[^1] : 0;
        if (total > 0) for (int i = 0; i < lies.Length; i++) lies[i] /= total;
        return lies;
    }

    /// <summary>The stance at lie: point along the segment, attitude blended between the segment's ends</summary>
    public Stance ComputeStanceAtLie(double lie)
    {
        int i = FindSeg(lie, out double t);
        if (i < 0) return mStances[0];
        Stance a = mStances[i], b = mStances[i + 1];
        return new Stance(a.Point.Along(t, b.Point), a.Vector * (1 - t) + b.Vector * t);
    }

    /// <summary>The unit direction of travel at lie (at a corner, the mean of the two segments' directions)</summary>
    public Vector3 ComputeTangentAtLie(double lie)
    {
        int i = FindSeg(lie, out double t);
        if (i < 0) return Vector3.Zero;
        var dir = SegDir(i);
        if (t < 1e-9 && i > 0) return (dir + SegDir(i - 1)).Normalized();
        if (t > 1 - 1e-9 && i + 2 < mStances.Count) return (dir + SegDir(i + 1)).Normalized();
        return dir;
    }

    /// <summary>A new path where the stance at lie takes the tilted attitude; the stances around it tilt by the same
    /// rotation, fading to none at TiltSpread away</summary>
    public StancePath TiltAdjusted(double lie, Stance tilted)
    {
        var orig = ComputeStanceAtLie(lie);
        var axis = orig.Vector * tilted.Vector;
        double angle = orig.Vector.AngleTo(tilted.Vector);
        var list = new List<Stance>();
        bool inserted = false;
        for (int i = 0; i < mStances.Count; i++)
        {
            if (!inserted && mLies[i] >= lie)
            {   inserted = true;
                if (Math.Abs(mLies[i] - lie) > 1e-9) list.Add(new Stance(orig.Point, tilted.Vector));
            }
            double w = Math.Max(0, 1 - Math.Abs(mLies[i] - lie) / TiltSpread);
            list.Add(axis.IsZero || w == 0 ? mStances[i] : mStances[i].Reoriented(mStances[i].Vector * Matrix3.Rotation(axis, angle * w)));
        }
        return new StancePath(list);
    }

    /// <summary>count + 1 stances at equal steps of lie, both ends included</summary>
    public List<Stance> GetSampledStances(int count = 64)
        => [.. Enumerable.Range(0, count + 1).Select(i => ComputeStanceAtLie((double)i / count))];

    Vector3 SegDir(int i) => (mStances[i + 1].Point - mStances[i].Point).Normalized();

    /// <summary>The segment holding lie and the fraction t along it (-1 for a path of fewer than two stances)</summary>
    int FindSeg(double lie, out double t)
    {
        t = 0;
        if (mStances.Count < 2) return -1;
        lie = Math.Clamp(lie, 0, 1);
        int i = 0;
        while (i < mLies.Length - 2 && mLies[i + 1] < lie) i++;
        double span = mLies[i + 1] - mLies[i];
        t = span > 0 ? Math.Clamp((lie - mLies[i]) / span, 0, 1) : 0;
        return i;
    }

    readonly List<Stance> mStances;
    readonly double[] mLies;
}
