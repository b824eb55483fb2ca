namespace Geo;

public partial struct Point2
{
    /// <summary>This point in 3D at height z.</summary>
    public readonly Geo3D.Point3 ToPoint3(double z = 0) => new(X, Y, z);
}
