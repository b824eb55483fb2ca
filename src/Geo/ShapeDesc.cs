using Flux;

namespace Geo;

/// <summary>What standard shape a pline is, with its size; Id is ShapeId.None for a pline of no standard shape</summary>
public readonly struct ShapeDesc
{
    public ShapeDesc(ShapeId id, params double[] sizes) => (Id, Sizes) = (id, sizes);

    public ShapeId Id { get; }

    /// <summary>The shape's dimensions (a circle: its radius)</summary>
    public double[] Sizes { get; }

    /// <summary>Recognizes the standard shape of a pline</summary>
    public static ShapeDesc Of(Pline pl)
        => pl.IsCircle ? new(ShapeId.Circle, pl[0].Radius) : new(ShapeId.None);

    /// <summary>The same standard shape with the same sizes, within tol</summary>
    public bool IsSimilar(ShapeDesc other, double tol = 1e-3)
        => Id != ShapeId.None && Id == other.Id && Sizes.Length == other.Sizes.Length
           && Sizes.Zip(other.Sizes).All(a => Math.Abs(a.First - a.Second) <= tol);
}
