using System.Collections;

namespace Flux;

/// <summary>A band repeated for each element of a list of the data (Path): its items (paths "Path[0]...") are drawn
/// once per element, the copies placed in Columns columns across the band's width, then row under row</summary>
public class RISubreport : RItem
{
    public RISubreport(Report owner, string path) : base(owner, path) => Items = new RItemList(owner, this);

    public RItemList Items { get; }

    /// <summary>How many copies of the band go side by side</summary>
    public int Columns
    {
        get => mColumns;
        set => mColumns = Math.Max(value, 1);
    }

    /// <summary>The element being drawn (its items' [0] stands for it)</summary>
    public int CurrentRow { get; private set; }

    public int GetRowCount() => (GetDataSource(Path) as IList)?.Count ?? 0;

    /// <summary>The offset of the copy of the band for element i</summary>
    public Vector2 GetOffset(int i) => new(i % Columns * (Bound.Width / Columns), i / Columns * Bound.Height);

    public override double GetActualHeight() => (GetRowCount() + Columns - 1) / Columns * Bound.Height;

    public override double Render(IPageDevice dev, Report.EView view)
    {
        if (!ShowsData(view))
        {   // the band's outline; the designer draws its items itself
            dev.StrokeColor = Color32.Gray(160);
            dev.StrokeWidth = 0.5f;
            dev.LineType = ELType.Dashed;
            dev.FillColor = Color32.Nil;
            dev.DrawRectangle(Bound);
            dev.LineType = ELType.Solid;
            return Bound.YMax;
        }
        int n = GetRowCount();
        for (int i = 0; i < n; i++)
        {
            CurrentRow = i;
            dev.PushMatrix(Matrix2.Translation(GetOffset(i)));
            foreach (var item in Items.Where(a => a.IsVisible()))
                item.Render(dev, view);
            dev.PopMatrix();
        }
        CurrentRow = 0;
        return Bound.YMin + GetActualHeight();
    }

    int mColumns = 1;
}
