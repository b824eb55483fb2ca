namespace Flux;

/// <summary>The tool modes by name, for the drawing tools that open with <c>using static UIModeName</c></summary>
public static class UIModeName
{
    public const EMode Point = EMode.Point;
    public const EMode Rect = EMode.Rect;
    public const EMode RectCenter = EMode.RectCenter;
    public const EMode PolygonIns = EMode.PolygonIns;
    public const EMode PolygonCircum = EMode.PolygonCircum;
    public const EMode PolygonEdge = EMode.PolygonEdge;
    public const EMode LineTangent = EMode.LineTangent;
    public const EMode Spline = EMode.Spline;
    public const EMode Text = EMode.Text;
}
