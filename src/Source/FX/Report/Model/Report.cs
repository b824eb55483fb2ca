using System.Runtime.CompilerServices;

namespace Flux;

/// <summary>A report: a page of items (labels, fields, tables...) filled from a data source, a dictionary of named
/// objects ("Part" → the part; "Sys" → the page number, date... added by Source). Load reads a template, Save writes
/// it, Run lays the items out over as many pages as the data needs.</summary>
[HubModify]
public class Report : INotifyPropChanged
{
    /// <summary>How the designer shows the report: Design = fields show their paths; TextOnly = the same, without the
    /// data buttons; Mini = the data's values in the items' frames; Flats = the values, with the items below a growing
    /// item (a table) pushed down as on the printed page</summary>
    public enum EView { Design, TextOnly, Mini, Flats }

    /// <summary>
    /// Source is set through its property so that a new report already holds the "Sys" entry.
    /// </summary>
    public Report()
    {
        Settings = new ReportSettings(this);
        Items = new RItemList(this, null);
        Source = new Dictionary<string, object>();
    }

    /// <summary>The report open in the designer</summary>
    public static Report Current { get; set; }

    /// <summary>The template file it was loaded from or saved to (null for a new one)</summary>
    public string FileName { get; set; }
    /// <summary>
    /// Used as the document name in Run and in the editor tab; "Report" stands for a template never
    /// loaded or saved.
    /// </summary>
    public string Name => FileName == null ? "Report" : Path.GetFileNameWithoutExtension(FileName);

    public ReportSettings Settings { get; }

    /// <summary>The items of the page (a subreport holds its own items)</summary>
    public RItemList Items { get; }

    /// <summary>Where new items go: the subreport being edited, else the page</summary>
    public RItemList Container => EditingSubreport?.Items ?? Items;

    /// <summary>The subreport whose items are being edited (null: the page's)</summary>
    public RISubreport EditingSubreport
    {
        get => mEditing;
        // Fires only on a real change, as do View and the other setters.
        set { if (mEditing != value) { mEditing = value; PFire(EProp.EditingSubreport); } }
    }

    public EView View
    {
        get => mView;
        set { if (mView != value) { mView = value; PFire(EProp.ReportView); } }
    }

    /// <summary>The data, by name; setting it adds the "Sys" entry (page number, date...)</summary>
    public Dictionary<string, object> Source
    {
        get => mSource;
        // Null becomes an empty dictionary. TryAdd keeps a "Sys" entry the caller already put in.
        set { mSource = value ?? new(); mSource.TryAdd("Sys", new ReportSys()); PFire(EProp.Data); }
    }

    /// <summary>Removes an item from the page or from its subreport</summary>
    public void Remove(RItem item)
    {
        // Removing the subreport being edited first returns editing to the page, so Container
        // never points at a removed list.
        if (mEditing == item) EditingSubreport = null;
        GetContainer(item).Remove(item);
    }

    /// <summary>The list holding the item</summary>
    public RItemList GetContainer(RItem item) => item.Envelope?.Items ?? Items;

    /// <summary>Reads a report template ("wad:reports/part.frep" or a file path)</summary>
    public static Report Load(string file)
    {
        // A null from BA.OpenRead becomes FileNotFoundException. The stream stays open until Read
        // is done.
        using var stm = BA.OpenRead(file) ?? throw new FileNotFoundException("No report template", file);
        var rep = ReportFile.Read(new StreamReader(stm));
        rep.FileName = file;
        return rep;
    }

    /// <summary>Writes the template to the file (FileName when null)</summary>
    public void Save(string file = null)
    {
        file ??= FileName;
        using (var w = new StreamWriter(BA.OpenWrite(file)))
            ReportFile.Write(this, w);
        // FileName changes only after the write succeeded, so a failed Save keeps the old name.
        FileName = file;
    }

    /// <summary>Lays the report out on the device's pages: the items go top-down; an item pushes the ones below it
    /// by what it grew (a table with many rows); an item that does not fit, or that asks for it, starts a new page;
    /// page-number labels show on every page. Returns the number of pages.</summary>
    public int Run(IPageDevice dev)
    {
        var usable = Settings.UsableRect;
        var def = Settings.RItemDefault;
        dev.UsableRect = usable;
        // Only page breaks call StartPage; the first page is not started here.
        dev.PageNo = 1;
        dev.StartDoc(Name, def.FontFamily, (float)def.FontSize);
        // Page-number labels stay out of the flow. EndPage draws them at their own place on every
        // page.
        var pageNos = Items.OfType<RILabel>().Where(a => a.IsPageNo).ToList();
        // Sorted top-down then left-right, so every item that can push item k is placed before it.
        var flow = Items.Where(a => !pageNos.Contains(a) && a.IsVisible())
            .OrderBy(a => a.Bound.YMin).ThenBy(a => a.Bound.XMin).ToList();
        var grow = new double[flow.Count];   // how far each item is pushed down
        var grew = new double[flow.Count];   // how much it came out taller than its frame (less: shorter)
        double pageShift = 0;
        bool pageEmpty = true;
        for (int k = 0; k < flow.Count; k++)
        {
            var it = flow[k];
            // pushed by the lowest items above it; of those side by side, by the one pushing most
            bool Below(RItem a, int i) => a.Bound.YMin >= flow[i].Bound.YMax - 1e-6;
            var above = Enumerable.Range(0, k).Where(i => Below(it, i)).ToList();
            // Only the lowest items above count: i is dropped when another item above lies below
            // i. With none the push is 0. Example: A (0..10) grew 5, B (12..20) sits below A, C
            // (25..) sits below both. B is pushed 5, and C is pushed by B alone: grow[B] +
            // grew[B].
            grow[k] = above.Where(i => !above.Any(m => m != i && Below(flow[m], i)))
                .Select(i => grow[i] + grew[i]).DefaultIfEmpty().Max();
            double y = it.Bound.YMin + grow[k] + pageShift;
            // An item alone on a page never breaks, even if it does not fit, so an oversized item
            // cannot loop through blank pages.
            if (!pageEmpty && (it.PageBreakBefore || y + it.GetActualHeight() > usable.YMax + 1e-6))
            {
                EndPage(dev, pageNos);
                dev.StartPage((float)Settings.PageSize.X, (float)Settings.PageSize.Y);
                // The shift lifts this item to the top of the new page, and every later item by
                // the same amount, so their gaps are kept.
                pageShift += usable.YMin - y;
                y = usable.YMin;
            }
            double bottom = Draw(dev, it, y - it.Bound.YMin);
            pageEmpty = false;
            // Negative when the item came out shorter than its frame; items below then move up.
            grew[k] = bottom - it.Bound.YMax;
        }
        // The last page gets its page numbers as well.
        EndPage(dev, pageNos);
        dev.EndDoc();
        return dev.PageNo;
    }

    void EndPage(IPageDevice dev, List<RILabel> pageNos)
    {
        foreach (var a in pageNos)
            Draw(dev, a, 0);
        dev.EndPage();
    }

    static double Draw(IPageDevice dev, RItem item, double dy)
    {
        // The translation is popped after each item, so page-number labels drawn with dy 0 sit at
        // their template place.
        dev.PushMatrix(Matrix2.Translation(0, dy));
        dev.StartItem(item);
        double bottom = item.Render(dev, EView.Flats);
        dev.EndItem();
        dev.PopMatrix();
        return bottom;
    }

    // INotifyPropChanged
    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        => BA.PWatch(ref mPCHandler, handler, file, line);
    public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);

    PropChangedHandler mPCHandler;
    RISubreport mEditing;
    EView mView;
    Dictionary<string, object> mSource;
}
