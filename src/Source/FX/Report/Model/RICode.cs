namespace Flux;

/// <summary>Lines of text of the data (Path holds a string[]: NC code...), flowing down Columns columns, with line
/// numbers if asked; it grows with the lines</summary>
public class RICode : RItem
{
    public RICode(Report owner, string path) : base(owner, path) { }

    public int Columns
    {
        get => mColumns;
        set => mColumns = Math.Clamp(value, 1, 4);
    }

    public bool LineNumbers { get; set; }

    /// <summary>The lines shown: the data's, numbered if asked; the path in brackets in a design view</summary>
    public string[] GetLines(Report.EView view)
    {
        if (!ShowsData(view)) return [$"[{Path}]"];
        var lines = GetDataSource(Path) as string[] ?? [];
        return LineNumbers ? lines.Select((a, i) => $"{i + 1,4}  {a}").ToArray() : lines;
    }

    /// <summary>Lines in each column</summary>
    int GetRows(int count) => (count + Columns - 1) / Columns;

    public override double GetActualHeight()
        => Math.Max(Bound.Height, GetRows(GetLines(Report.EView.Flats).Length) * Settings.GetTextLineHeight());

    public override double Render(IPageDevice dev, Report.EView view)
    {
        var lines = GetLines(view);
        double lh = Settings.GetTextLineHeight(), wid = Bound.Width / Columns;
        double bottom = ShowsData(view) ? Bound.YMin + GetActualHeight() : Bound.YMax;
        DrawFrame(dev, new Bound2(Bound.XMin, Bound.YMin, Bound.XMax, bottom));
        Settings.SetFont(dev);
        dev.Alignment = ETextAlign.END;
        int rows = GetRows(lines.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            double x = Bound.XMin + i / rows * wid, y = Bound.YMin + i % rows * lh;
            dev.DrawText(lines[i], new Bound2(x, y, x + wid, y + lh));
        }
        return bottom;
    }

    int mColumns = 1;
}
