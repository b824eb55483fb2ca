namespace Flux;

/// <summary>The edit commands (from the keyboard or the Edit menu) that the current editor and its agent handle.</summary>
public enum EEditCmd
{
    None,
    SelectAll,
}
