namespace Flux
{
    /// <summary>Where a text stands across its anchor</summary>
    public enum EHorizontalAlignment
    {
        Left,
        Center,
        Right,
    }
}
