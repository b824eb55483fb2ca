namespace Flux;

/// <summary>How the shape maker repeats a shape (in the order of its pattern list; the name names the picture, wad:ui/patterns/NAME.vdwg)</summary>
public enum EPattern
{
    Single, LinearArray, GridArray, CircularArray, ArcArray,
}
