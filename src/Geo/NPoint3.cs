namespace Geo3D;

/// <summary>A 3D point or count triple with integer components.</summary>
public struct NPoint3
{
    public int X, Y, Z;

    public NPoint3(int x, int y, int z) { X = x; Y = y; Z = z; }

    public override readonly string ToString() => $"{X}x{Y}x{Z}";
}
