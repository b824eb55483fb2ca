namespace Flux
{
    /// <summary>Named colours of the drawing tools' bar (ModeBar imports this class; it takes its colours from Theme and FBrush today)</summary>
    public static class Colors;
}
