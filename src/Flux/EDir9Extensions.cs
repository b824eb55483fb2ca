namespace Flux;

/// <summary>The row and column parts of an EDir9 direction.</summary>
public static class EDir9Extensions
{
    /// <summary>The vertical part of the direction: N, Center or S</summary>
    public static EDir9 Vertical(this EDir9 dir)
        => (EDir9)((int)dir / 3 * 3 + 1);

    /// <summary>The horizontal part of the direction: W, Center or E</summary>
    public static EDir9 Horizontal(this EDir9 dir)
        => (EDir9)(3 + (int)dir % 3);
}
