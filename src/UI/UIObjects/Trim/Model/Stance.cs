namespace Flux;

/// <summary>How the nozzle stands at a point of a trim contour: the point and the attitude (unit vector from the point
/// up the nozzle).</summary>
public readonly struct Stance(Point3 point, Vector3 vector)
{
    public Point3 Point { get; } = point;
    public Vector3 Vector { get; } = vector.Normalized();

    /// <summary>The same point with another attitude</summary>
    public Stance Reoriented(Vector3 vector) => new(Point, vector);

    public override string ToString() => $"{Point} {Vector}";
}
