namespace Flux;

/// <summary>A standard shape with its parameters (the shape maker's lengths, angles in degrees), placed at a point and
/// turned by an angle (radians).</summary>
public class StdShapeDesc
{
    public StdShapeDesc(ShapeId id, Point2 pos, double angle, double[] args)
        => (Id, Pos, Angle, Args) = (id, pos, angle, args ?? []);

    public ShapeId Id { get; }
    public Point2 Pos { get; }
    public double Angle { get; }
    public double[] Args { get; }

    /// <summary>The shape's outline, turned and placed.</summary>
    public Pline MakePline() => ShapeMaker.Make(Id, Args)?.Xform(Matrix2.Rotation(Angle) * Matrix2.Translation(Pos));
}
