namespace Flux;

/// <summary>Deconstruction of a size: var (w, h) = size</summary>
public static class Size2Extensions
{
    public static void Deconstruct(this Size2 s, out double x, out double y) => (x, y) = (s.X, s.Y);
}
