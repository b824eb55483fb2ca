namespace Flux;

/// <summary>The eight compass directions and the centre, as the cells of a 3x3 grid row by row from the top
/// (north is up); the resize handles of a box.</summary>
public enum EDir9
{
    NW, N, NE,
    W, Center, E,
    SW, S, SE,
    North = N,
}
