namespace Flux;

/// <summary>A data value (Path) as text, or drawn as a QR code or a Code 128 bar code</summary>
public class RIField : RItem
{
    public RIField(Report owner, string path) : base(owner, path) { }

    public bool IsQRCode { get; set; }
    public bool IsBarcode { get; set; }
    /// <summary>Decimals of numbers; -1 for up to 3</summary>
    public int Decimals { get; set; } = -1;
    /// <summary>The unit numbers show in: 0 mm, 1 inch, 2 %, 3 as they are</summary>
    public int Unit { get; set; }

    /// <summary>The text shown: the value, or "[path]" when the view shows paths</summary>
    public string GetText(Report.EView view)
        => ShowsData(view) ? Format(GetDataSource(Path), Decimals, Unit) : $"[{Path}]";

    public override double Render(IPageDevice dev, Report.EView view)
    {
        DrawFrame(dev, Bound);
        var text = GetText(view);
        if ((IsQRCode || IsBarcode) && text.Length > 0)
        {
            dev.StrokeColor = Color32.Nil;
            dev.StrokeWidth = 0;
            dev.FillColor = Settings.TextColor;
            dev.DrawShapes(IsQRCode ? GetQRModules(text, Bound) : GetBars(text, Bound));
        }
        else
        {
            Settings.SetFont(dev);
            dev.DrawText(text, Bound);
        }
        return Bound.YMax;
    }

    /// <summary>The dark modules of the text's QR code as squares, centred in the rectangle with a 4-module quiet zone;
    /// the dark runs of a row are one rectangle each</summary>
    public static List<Pline> GetQRModules(string text, Bound2 rect)
    {
        var data = QRCode.Encode(text, QRCode.ECC.M).Data;
        int n = data.GetLength(0);
        double m = Math.Min(rect.Width, rect.Height) / (n + 8);
        double x0 = rect.Midpoint.X - m * n / 2, y0 = rect.Midpoint.Y - m * n / 2;
        var list = new List<Pline>();
        for (int r = 0; r < n; r++)
            for (int c = 0; c < n; c++)
            {
                if (!data[r, c]) continue;
                int c1 = c;
                while (c1 + 1 < n && data[r, c1 + 1]) c1++;
                list.Add(Pline.MakeRectangle(x0 + c * m, y0 + r * m, x0 + (c1 + 1) * m, y0 + (r + 1) * m));
                c = c1;
            }
        return list;
    }

    /// <summary>The bars of the text's Code 128 code over the rectangle's height, with a 10-module quiet zone each side</summary>
    public static List<Pline> GetBars(string text, Bound2 rect)
    {
        var widths = Code128.GetWidths(text);
        double m = rect.Width / (widths.Sum() + 20), x = rect.XMin + 10 * m;
        var list = new List<Pline>();
        for (int i = 0; i < widths.Count; i++)
        {
            if (i % 2 == 0)
                list.Add(Pline.MakeRectangle(x, rect.YMin, x + widths[i] * m, rect.YMax));
            x += widths[i] * m;
        }
        return list;
    }
}
