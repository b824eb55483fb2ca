namespace Flux;

/// <summary>A grid of small pictures of the data (Path holds an IThumbnailsSource: the parts of a layout...), Columns
/// across, each Aspect times its width high with its caption under it; it grows with their number</summary>
public class RIThumbnails : RItem
{
    public RIThumbnails(Report owner, string path) : base(owner, path) { }

    public int Columns { get; set; } = 4;
    /// <summary>Height over width of a picture</summary>
    public double Aspect { get; set; } = 0.75;
    /// <summary>The gap between the pictures</summary>
    public double Gutter { get; set; } = 6;

    IThumbnailsSource GetSource() => GetDataSource(Path) as IThumbnailsSource;

    /// <summary>The picture rectangle of thumbnail i (its caption goes under it)</summary>
    public Bound2 GetCell(int i)
    {
        int cols = Math.Max(Columns, 1);
        double w = (Bound.Width - (cols - 1) * Gutter) / cols, h = w * Aspect;
        double x = Bound.XMin + i % cols * (w + Gutter), y = Bound.YMin + i / cols * (h + Settings.GetTextLineHeight() + Gutter);
        return new Bound2(x, y, x + w, y + h);
    }

    public override double GetActualHeight()
    {
        int n = GetSource()?.Count ?? 0;
        return n == 0 ? Bound.Height : GetCell(n - 1).YMax + Settings.GetTextLineHeight() - Bound.YMin;
    }

    public override double Render(IPageDevice dev, Report.EView view)
    {
        var src = ShowsData(view) ? GetSource() : null;
        if (src == null)
        {
            DrawFrame(dev, Bound);
            Settings.SetFont(dev);
            dev.Alignment = ETextAlign.MC;
            dev.DrawText($"[{Path}]", Bound);
            return Bound.YMax;
        }
        double lh = Settings.GetTextLineHeight();
        for (int i = 0; i < src.Count; i++)
        {
            var cell = GetCell(i);
            src.Render(i, dev, cell, (int)Settings.DPI);
            Settings.SetFont(dev);
            dev.Alignment = ETextAlign.Top;
            dev.DrawText(src.GetCaption(i) ?? "", new Bound2(cell.XMin, cell.YMax, cell.XMax, cell.YMax + lh));
        }
        return Bound.YMin + GetActualHeight();
    }
}
