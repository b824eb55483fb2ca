namespace Flux;

/// <summary>How a report item looks: colours, stroke, fonts of its text and of its header (labels, table headers).
/// The report's RItemDefault holds the values new items start from.</summary>
public class RItemSettings
{
    public Color32 BgrdColor { get; set; } = Color32.Nil;
    public Color32 StrokeColor { get; set; } = Color32.Nil;
    public Color32 FillColor { get; set; } = Color32.Nil;
    public Color32 TextColor { get; set; } = Color32.Black;
    public double StrokeWidth { get; set; } = 0.5;

    public string FontFamily { get; set; } = "Arial";
    public double FontSize { get; set; } = 10;
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public ETextAlign TextAlignment { get; set; } = ETextAlign.END;

    public Color32 HeaderTextColor { get; set; } = Color32.Black;
    public string HeaderFontFamily { get; set; } = "Arial";
    public double HeaderFontSize { get; set; } = 10;
    public bool HeaderBold { get; set; } = true;
    public bool HeaderItalic { get; set; }

    /// <summary>Resolution of pictures drawn as bitmaps</summary>
    public double DPI { get; set; } = 150;
    /// <summary>Vector pictures of 3D models go into a PDF flat, not as 3D</summary>
    public bool No3DPDF { get; set; }
    /// <summary>The view direction of 3D pictures: tilt about X and turn about Z, in degrees</summary>
    public double ViewpointX { get; set; } = -60;
    public double ViewpointZ { get; set; } = 30;

    /// <summary>The height of one line of text in the item's font</summary>
    public double GetTextLineHeight() => Math.Ceiling(FontSize * 1.25);
    /// <summary>The height of one line of the header font</summary>
    public double GetHeaderLineHeight() => Math.Ceiling(HeaderFontSize * 1.25);

    public RItemSettings Clone() => (RItemSettings)MemberwiseClone();

    /// <summary>Sets the device for text (header = the header font) in the settings' colour and alignment</summary>
    public void SetFont(IPageDevice dev, bool header = false)
    {
        dev.FontFamily = header ? HeaderFontFamily : FontFamily;
        dev.FontSize = (float)(header ? HeaderFontSize : FontSize);
        dev.Bold = header ? HeaderBold : Bold;
        dev.Italic = header ? HeaderItalic : Italic;
        dev.TextColor = header ? HeaderTextColor : TextColor;
        dev.Alignment = TextAlignment;
    }

    /// <summary>Sets the device's stroke and fill (strokeless when there is no stroke colour or width)</summary>
    public void SetPen(IPageDevice dev, Color32 fill)
    {
        bool stroke = !StrokeColor.IsNil && StrokeWidth > 1e-3;
        dev.StrokeColor = stroke ? StrokeColor : Color32.Nil;
        dev.StrokeWidth = stroke ? (float)StrokeWidth : 0;
        dev.LineType = ELType.Solid;
        dev.FillColor = fill;
    }
}
