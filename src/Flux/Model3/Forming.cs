namespace Flux;

/// <summary>A forming pressed into a plane (a louvre, emboss, dimple...): its footprint in the plane's coordinates,
/// its height, and, once identified, its name and what kind of shape it is.</summary>
public class Forming(E3Plane owner, IEnumerable<Pline> footprint, double height)
{
    public enum EType { Cylinder, Hemi }

    /// <summary>What a recognised forming is, with its sizes (Cylinder: radius, angle°; Hemi: radius, angle°, radius 2).</summary>
    public record Semantic(EType Type, double[] Args);

    public E3Plane Owner { get; } = owner;

    /// <summary>The outline(s) the forming covers on its plane.</summary>
    public Pline[] Footprint { get; } = [.. footprint];

    public double Height { get; set; } = height;

    /// <summary>The name it was taught as (null if not identified).</summary>
    public string Name { get; set; }

    public bool IsIdentified => !string.IsNullOrEmpty(Name);

    public Semantic Semantics { get; set; }

    /// <summary>True if the other forming has the same height and a footprint equal to this one moved and turned
    /// (and mirrored if <paramref name="allowMirror"/>).</summary>
    public bool SimilarTo(Forming other, bool allowMirror)
    {
        if (other == null || Math.Abs(Height - other.Height) > 1e-3 || Footprint.Length != other.Footprint.Length) return false;
        if (other == this) return true;
        var a = Footprint.MaxBy(p => p.Area);
        var b = other.Footprint.MaxBy(p => p.Area);
        return a != null && b != null && Math.Abs(a.Area - b.Area) < 1e-3 * Math.Max(1, a.Area) && a.SimilarTo(b, allowMirror, 1e-3) != null;
    }
}
