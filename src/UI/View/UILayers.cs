namespace Flux;

/// <summary>The pen of a drawing layer of the viewport: colour, line type and width.</summary>
public class UILayer(Color32 color, ELType lineType = ELType.Solid, double width = 1)
{
    public Color32 Color { get; } = color;
    public ELType LineType { get; } = lineType;
    public double Width { get; } = width;
}

/// <summary>The pens of the viewport's drawing layers (<see cref="ELayer"/>), and the colour an object is drawn
/// with on a layer in a mood.</summary>
public static class UILayers
{
    /// <summary>The pen of a layer (the default pen for layers without one of their own).</summary>
    public static UILayer Get(ELayer layer) => sPens.TryGetValue(layer, out var pen) ? pen : sDefault;

    /// <summary>The colour to draw with on <paramref name="layer"/> in <paramref name="mood"/>: the object's own
    /// <paramref name="color"/> if it has one, else the layer's; hot objects take the highlight colour, dreamy
    /// ones are faded halfway to white, bad ones are red.</summary>
    public static Color32 GetColor(ELayer layer, EMood mood, Color32 color)
    {
        var c = color.IsNil ? Get(layer).Color : color;
        return mood switch
        {
            EMood.Hot => Get(ELayer.Hilite).Color,
            EMood.Dreamy => new Color32((c.R + 255) / 2, (c.G + 255) / 2, (c.B + 255) / 2, c.A),
            EMood.Bad => Color32.Red,
            _ => c,
        };
    }

    static readonly UILayer sDefault = new(Color32.Black);

    static readonly Dictionary<ELayer, UILayer> sPens = new()
    {
        [ELayer.Drawing] = new(Color32.Black),
        [ELayer.Hilite] = new(new Color32(255, 128, 0), ELType.Solid, 2),
        [ELayer.Selected] = new(new Color32(255, 128, 0), ELType.Solid, 2),
        [ELayer.BendUp] = new(new Color32(0, 120, 0), ELType.Dashed),
        [ELayer.BendDown] = new(new Color32(0, 0, 200), ELType.DashDot),
        [ELayer.Construction] = new(Color32.Gray(150), ELType.Dotted),
        [ELayer.Dims] = new(new Color32(0, 90, 160)),
        [ELayer.Feedback] = new(Color32.Magenta),
        [ELayer.TmpFeedback] = new(Color32.Magenta, ELType.Dashed),
        [ELayer.Snap] = new(Color32.Red),
        [ELayer.Widget] = new(new Color32(0, 110, 210)),
    };
}
