namespace Flux;

/// <summary>The draggable marker of where a cut enters its contour.</summary>
public class ContourEntryPresenter(TrimCutCAM cut)
{
    public TrimCutCAM Cut { get; } = cut;

    public double ContourEntryOffset
    {
        get => Cut.ContourEntryOffset;
        set { Cut.ContourEntryOffset = value; mMarker = null; }
    }

    /// <summary>Where the marker is drawn: at the entry, or where it is being dragged</summary>
    public Point3 MarkerPosition
    {
        get => mMarker ?? PointAt(ContourEntryOffset);
        set => mMarker = value;
    }

    /// <summary>The mounted contour's points with their offsets along it</summary>
    public IEnumerable<(Point3, double)> GetContourPoints()
    {
        var path = Cut.Contour.CreateBasePath();
        double len = Cut.Contour.Length;
        var lies = StancePath.ComputeLies(path.Stances.Select(a => a.Point).ToList());
        return path.Stances.Take(path.Stances.Count - 1).Select((a, i) => (a.Point, lies[i] * len));
    }

    Point3 PointAt(double offset)
    {
        double len = Cut.Contour.Length;
        return Cut.Contour.CreateBasePath().ComputeStanceAtLie(len > 0 ? offset / len : 0).Point;
    }

    Point3? mMarker;
}
