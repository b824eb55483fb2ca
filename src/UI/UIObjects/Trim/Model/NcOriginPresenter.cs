namespace Flux;

/// <summary>The draggable origin of the trim NC program, kept within the machine's travel.</summary>
public class NcOriginPresenter(TrimTech tech)
{
    public TrimTech Tech { get; } = tech;

    public Point3 NcOriginPt
    {
        get => Tech.NcOrigin;
        set => Tech.NcOrigin = value.Clamp(Tech.TrimMachine.Travel);
    }

    public double XAxisMin => Tech.TrimMachine.Travel.XMin;
    public double XAxisMax => Tech.TrimMachine.Travel.XMax;
    public double YAxisMin => Tech.TrimMachine.Travel.YMin;
    public double YAxisMax => Tech.TrimMachine.Travel.YMax;
    public double ZAxisMin => Tech.TrimMachine.Travel.ZMin;
    public double ZAxisMax => Tech.TrimMachine.Travel.ZMax;

    /// <summary>The points the origin snaps to: the corners and the centres of the top and bottom of the mounted part's box</summary>
    public IEnumerable<Point3> GetNcOriginSnaps()
    {
        var b = Tech.MountedBound;
        if (b.IsEmpty) yield break;
        foreach (var z in new[] { b.ZMin, b.ZMax })
        {
            foreach (var x in new[] { b.XMin, b.XMax })
                foreach (var y in new[] { b.YMin, b.YMax })
                    yield return new Point3(x, y, z);
            yield return new Point3(b.Midpoint.X, b.Midpoint.Y, z);
        }
    }
}
