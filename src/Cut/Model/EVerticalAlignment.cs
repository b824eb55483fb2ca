namespace Flux
{
    /// <summary>Where a text stands above or below its anchor</summary>
    public enum EVerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }
}
