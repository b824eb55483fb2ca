using System.Collections;
using System.Reflection;

namespace Flux;

/// <summary>A table over a list of the data (Path): a header row, then one row per element, one column per chosen
/// member of the elements. It grows with its rows unless FixedHeight.</summary>
public class RITable : RItem
{
    /// <summary>A column: the member shown (Field), its title, width (0: a share of the room left) and unit; a picture
    /// column (Figure) is AspectRatio times its width high</summary>
    public class Column
    {
        public Column() { }

        public Column(PropertyInfo pi)
        {
            Field = pi.Name;
            var tag = pi.GetCustomAttribute<RepAttribute>()?.Tag;
            Name = tag != null ? tag.XL() : pi.Name.UnCamel();
        }

        public string Field { get; set; }
        public string Name { get; set; }
        public Dictionary<ELanguage, string> NameXL { get; set; }
        public float Width { get; set; }
        public float AspectRatio { get; set; } = 0.75f;
        public float StrokeWidth { get; set; } = 0.5f;
        public int Unit { get; set; }

        public string GetName() => NameXL != null && NameXL.TryGetValue(FX.Env.Language, out var t) ? t : Name;
    }

    public RITable(Report owner, string path) : base(owner, path) { }

    public List<Column> Cols { get; } = [];

    /// <summary>The column being edited in the panel (-1: the table)</summary>
    public int SelectedIndex
    {
        get => mSelected;
        // Listeners are told only on a real change.
        set { if (mSelected != value) { mSelected = value; PFire(EProp.Column); } }
    }

    /// <summary>The table keeps its frame's height: rows that do not fit are left out</summary>
    public bool FixedHeight { get; set; }

    /// <summary>The columns a table over elements of the type starts with: its [Rep] properties marked AutoInclude,
    /// less lists and pictures (those are tables and pictures of their own)</summary>
    public static List<Column> MakeColumns(Type elemType)
        => elemType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.GetCustomAttribute<RepAttribute>() is { AutoInclude: true }
                && !(p.PropertyType != typeof(string) && p.PropertyType.IsVector(out _))
                && !typeof(IPictureSource).IsAssignableFrom(p.PropertyType))
            .Select(p => new Column(p)).ToList();

    /// <summary>The rows of the data (null when the path holds no list)</summary>
    public IList GetRows() => GetDataSource(Path) as IList;

    /// <summary>The columns shown: Cols, or all the [Rep] columns of the rows' type while none is chosen</summary>
    public List<Column> GetShownColumns()
    {
        if (Cols.Count > 0) return Cols;
        var rows = GetRows();
        var type = rows?.GetType();
        // Columns come from the element type only when none are chosen. A path that holds no list
        // gives the empty Cols.
        return type != null && type.IsVector(out var et) ? MakeColumns(et) : Cols;
    }

    public double HeaderHeight => Settings.GetHeaderLineHeight() + 2;

    /// <summary>The height of a row: a text line, or the tallest picture column</summary>
    public double GetRowHeight(List<Column> cols)
    {
        double h = Settings.GetTextLineHeight() + 2;
        var et = GetRows()?.GetType() is Type t && t.IsVector(out var e) ? e : null;
        for (int i = 0; i < cols.Count; i++)
            if (et?.GetProperty(cols[i].Field)?.PropertyType == typeof(Figure))
                h = Math.Max(h, GetColumnSpan(cols, i, Bound).Width * cols[i].AspectRatio);
        return h;
    }

    /// <summary>The left and right of column i (as a bound of zero height): set widths first, the room left shared
    /// by the columns of width 0</summary>
    static Bound2 GetColumnSpan(List<Column> cols, int i, Bound2 frame = default)
    {
        // The set widths come off the frame first. For a frame of 100 with widths 30, 0, 0, free
        // is 70 and each auto column is 35, so column 2 spans 65..100 past XMin.
        double x = frame.XMin, free = frame.Width - cols.Sum(c => c.Width);
        int auto = cols.Count(c => c.Width <= 0);
        // Max(auto, 1) avoids dividing by zero when every width is set, and a negative share is
        // clipped to 0.
        double Wid(Column c) => c.Width > 0 ? c.Width : Math.Max(free / Math.Max(auto, 1), 0);
        for (int j = 0; j < i; j++) x += Wid(cols[j]);
        return new Bound2(x, 0, x + Wid(cols[i]), 0);
    }

    /// <summary>The rectangle of a cell: row 0 is the header, column col of the shown columns</summary>
    public Bound2 GetCellRect(int row, int col)
    {
        var cols = GetShownColumns();
        var span = GetColumnSpan(cols, col, Bound);
        // The header sits at the top and every data row has the same height, so row r starts at
        // the header plus r-1 rows.
        double y = Bound.YMin + (row == 0 ? 0 : HeaderHeight + (row - 1) * GetRowHeight(cols));
        return new Bound2(span.XMin, y, span.XMax, y + (row == 0 ? HeaderHeight : GetRowHeight(cols)));
    }

    /// <summary>How many data rows show: all, or those fitting the frame when FixedHeight</summary>
    int GetRowCount(Report.EView view)
    {
        // Without data, one placeholder row is shown.
        if (!ShowsData(view)) return 1;
        int n = GetRows()?.Count ?? 0;
        if (FixedHeight)
            n = Math.Min(n, (int)Math.Floor((Bound.Height - HeaderHeight) / GetRowHeight(GetShownColumns()) + 1e-9));
        // A frame shorter than its header would otherwise give a negative count.
        return Math.Max(n, 0);
    }

    public override double GetActualHeight()
        => FixedHeight ? Bound.Height : HeaderHeight + GetRowCount(Report.EView.Flats) * GetRowHeight(GetShownColumns());

    public override double Render(IPageDevice dev, Report.EView view)
    {
        var cols = GetShownColumns();
        int n = GetRowCount(view);
        // A fixed table, or one showing no data, ends at its frame's bottom. Otherwise it ends
        // where its rows end.
        double bottom = FixedHeight || !ShowsData(view) ? Bound.YMax : Bound.YMin + GetActualHeight();
        DrawFrame(dev, new Bound2(Bound.XMin, Bound.YMin, Bound.XMax, bottom));
        var rows = ShowsData(view) ? GetRows() : null;
        for (int c = 0; c < cols.Count; c++)
        {
            var col = cols[c];
            var head = GetCellRect(0, c);
            Settings.SetFont(dev, header: true);
            dev.DrawText(col.GetName(), head);
            for (int r = 1; r <= n; r++)
            {
                var cell = GetCellRect(r, c);
                var value = rows == null ? null : BA.GetField(rows[r - 1], col.Field);
                if (value is Figure fig)
                    dev.DrawFigure(fig, cell.InflatedL(-1));
                else
                {
                    Settings.SetFont(dev);
                    // With no data, the field name in brackets stands in for the value.
                    dev.DrawText(rows == null ? $"[{col.Field}]" : Format(value, -1, col.Unit), cell);
                }
            }
            // the line under the header and the one right of the column
            dev.StrokeColor = Settings.StrokeColor.IsNil ? Color32.Gray(128) : Settings.StrokeColor;
            dev.StrokeWidth = col.StrokeWidth;
            dev.FillColor = Color32.Nil;
            dev.DrawShape(Pline.MakeLine(new(head.XMin, head.YMax), new(head.XMax, head.YMax)));
            // The last column gets no right line, as the frame already closes it.
            if (c < cols.Count - 1)
                dev.DrawShape(Pline.MakeLine(new(head.XMax, head.YMin), new(head.XMax, bottom)));
        }
        return bottom;
    }

    int mSelected = -1;
}
