namespace Flux;

/// <summary>A closed shell of surfaces (a trim blank read from a 3D file).</summary>
public class SolidShell(IEnumerable<Surface> surfaces)
{
    public List<Surface> Surfaces { get; } = [.. surfaces];
    public Bound3 Bound => new(Surfaces.SelectMany(a => a.Mesh3.Pts));
}
