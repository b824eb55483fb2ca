namespace Flux;

/// <summary>A rib plate of a trim fixture: upright, along X (at y = At) or along Y (at x = At); its outline in the
/// plate's plane (h along the plate, y the height z).</summary>
public class TrimFixturePlate(bool alongX, int index, double at, Pline contour)
{
    public bool AlongX { get; } = alongX;
    public int Index { get; } = index;
    public double At { get; } = at;
    public List<Pline> Contours { get; } = [contour];
}
