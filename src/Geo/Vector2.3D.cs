namespace Geo;

public partial struct Vector2
{
    /// <summary>This vector in 3D with Z = 0.</summary>
    public readonly Geo3D.Vector3 ToVector3() => new(X, Y, 0);
}
