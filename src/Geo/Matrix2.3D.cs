namespace Geo;

public partial class Matrix2
{
    /// <summary>This plane transform as a 3D one (Z unchanged).</summary>
    public Geo3D.Matrix3 ToMatrix3() => new(M11, M12, 0, M21, M22, 0, 0, 0, 1, DX, DY, 0);
}
