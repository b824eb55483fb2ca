using Flux;

namespace Geo;

/// <summary>Text of a standard shape description.</summary>
public static class ShapeDescExtensions
{
    /// <summary>The shape's name and sizes ("Circle 5"; "Hexagon 20x3"), empty for a pline of no standard shape.</summary>
    public static string ToS(this ShapeDesc sd)
        => sd.Id == ShapeId.None ? "" : $"{sd.Id.XL()} {string.Join("x", (sd.Sizes ?? []).Select(a => a.ToS(1)))}".TrimEnd();
}
