/*
 * Tests of the report engine. A Report holds named source objects and a list of items placed by
 * their bounds. Run lays those items out on an IPageDevice: it grows tables with their rows, moves
 * later items down, breaks pages and numbers them, and returns the page count. A Recorder device
 * keeps each drawn text with its page and transformed rectangle, so the tests can check positions.
 * Other tests cover columns built from [Rep] members, template save and load, designer panels that
 * report edits through Hub.Modified, and Code128 barcode widths and symbols.
 */
namespace Flux.Tests;

public class ReportTests
{
    /// <summary>
    /// Row type for the table tests; only Diameter and Kind become automatic columns, with Diameter
    /// headed "Dia", while Note (AutoInclude off) and the Inner list are left out.
    /// </summary>
    public class Hole
    {
        [Rep("Dia")] public double Diameter { get; set; }
        [Rep] public string Kind { get; set; }
        [Rep(AutoInclude = false)] public string Note { get; set; }
        [Rep] public List<Hole> Inner { get; set; }
    }

    /// <summary>Records the texts drawn: page, text, rectangle on the page</summary>
    internal class Recorder : IPageDevice
    {
        /// <summary>
        /// One entry per DrawText: the page current at that time, the text, and its rectangle
        /// mapped through the current matrix.
        /// </summary>
        public List<(int Page, string Text, Bound2 Rect)> Texts = [];
        readonly Stack<Matrix2> mStack = new();
        Matrix2 mXfm = Matrix2.Identity;
        public Bound2 UsableRect { get; set; }
        public int PageNo { get; set; } = 1;
        public Color32 FillColor { set { } }
        public Color32 StrokeColor { set { } }
        public Color32 TextColor { set { } }
        public float StrokeWidth { set { } }
        public ELType LineType { set { } }
        public EImgInterp ImgInterp { set { } }
        public ETextAlign Alignment { set { } }
        public string FontFamily { set { } }
        public float FontSize { set { } }
        public bool Bold { set { } }
        public bool Italic { set { } }
        public void DrawShape(Pline pline) { }
        public void DrawShapes(IEnumerable<Pline> plines) { }
        public void DrawRectangle(Bound2 b) { }
        public void DrawText(string text, Bound2 rect) => Texts.Add((PageNo, text, rect * mXfm));
        public int Figures;
        public void DrawFigure(Figure figure, Bound2 rect) => Figures++;
        /// <summary>
        /// The new matrix is composed onto the current one and the old one is saved, so PopMatrix
        /// undoes nested pushes in reverse order.
        /// </summary>
        public void PushMatrix(Matrix2 mat) { mStack.Push(mXfm); mXfm = mat * mXfm; }
        public void PopMatrix() => mXfm = mStack.Pop();
        public void StartItem(object item) { }
        public void EndItem() { }
        public void StartDoc(string signature, string fontFamily, float fontSize) { }
        /// <summary>
        /// Each StartPage advances the page number recorded for the texts drawn after it.
        /// </summary>
        public void StartPage(float xPage, float yPage) => PageNo++;
        public void EndPage() { }
        public void EndDoc() { }
        /// <summary>
        /// Single throws unless exactly one drawn text equals the string, so each Find also checks
        /// that the text is unique.
        /// </summary>
        public Bound2 Find(string text) => Texts.Single(a => a.Text == text).Rect;
    }

    /// <summary>
    /// The source has "Part" (thickness 2, named Bracket) and "Holes", where hole i has diameter 5
    /// + i and kind "K" + i; 30 holes give diameters 5 to 34.
    /// </summary>
    static Report MakeReport(int holes)
    {
        var part = new Part { Thickness = 2, MatlName = "Steel" };
        part.Info.Name = "Bracket";
        var rep = new Report();
        rep.Source = new() { ["Part"] = part, ["Holes"] = Enumerable.Range(0, holes).Select(i => new Hole { Diameter = 5 + i, Kind = "K" + i }).ToList() };
        return rep;
    }

    [Fact]
    public void Run_GrowsTable_PushesItemsBelow_BreaksPages_NumbersPages()
    {
        var rep = MakeReport(30);
        rep.Items.AddM(new RILabel(rep, "Name:") { Bound = new(36, 36, 100, 50) },
            new RIField(rep, "Part.Thickness") { Bound = new(100, 36, 200, 50), Decimals = 2 },
            new RITable(rep, "Holes") { Bound = new(36, 60, 300, 90) },
            new RILabel(rep, "After") { Bound = new(36, 100, 100, 114) },
            new RILabel(rep, "Notes") { Bound = new(36, 120, 100, 134), PageBreakBefore = true },
            new RILabel(rep, "Page <Page>") { Bound = new(36, 810, 200, 824), IsPageNo = true });
        var tab = (RITable)rep.Items[2];
        // A row is the default text line height plus 2, so the 30-row table is its header plus 30
        // rows high, not its designed 30 (60 to 90).
        double row = rep.Settings.RItemDefault.GetTextLineHeight() + 2;
        Assert.Equal(tab.HeaderHeight + 30 * row, tab.GetActualHeight());
        var dev = new Recorder();
        // Two pages, because the Notes label asks for a page break before it.
        Assert.Equal(2, rep.Run(dev));
        // Thickness 2 with Decimals 2 prints "2.00" at the field's designed bound on page 1.
        Assert.Equal((1, new Bound2(100, 36, 200, 50)), (dev.Texts.Single(a => a.Text == "2.00").Page, dev.Find("2.00")));
        // Dia and Kind are drawn once each, so the header is drawn only once.
        Assert.Equal(2, dev.Texts.Count(a => a.Text == "Dia" || a.Text == "Kind"));
        // The last row (hole 29, diameter 34) starts at 60 + header + 29 rows.
        Assert.Equal(60 + tab.HeaderHeight + 29 * row, dev.Find("34").YMin, 6);
        // After is pushed down by the table's growth, its actual height minus the designed 30.
        Assert.Equal(100 + tab.GetActualHeight() - 30, dev.Find("After").YMin, 6);
        // After the break, Notes is placed at y 36 on page 2 instead of its designed 120.
        Assert.Equal((2, 36.0), (dev.Texts.Single(a => a.Text == "Notes").Page, dev.Find("Notes").YMin));
        // The page-number label stays at its fixed 810 on both pages, with <Page> replaced by the
        // number.
        Assert.Equal(810, dev.Find("Page 1").YMin);
        Assert.Equal(810, dev.Find("Page 2").YMin);
        // FixedHeight keeps the designed 30 however many rows there are.
        tab.FixedHeight = true;
        Assert.Equal(30, tab.GetActualHeight());
    }

    [Fact]
    public void Run_ItemsBelowTablesSideBySide_MoveByTheLargerGrowth_UnderAnEmptyBand_MoveUp()
    {
        var rep = MakeReport(10);
        rep.Source["Few"] = ((List<Hole>)rep.Source["Holes"]).Take(3).ToList();
        rep.Source["None"] = new List<Hole>();
        var tab = new RITable(rep, "Holes") { Bound = new(36, 60, 200, 90) };
        rep.Items.AddM(tab, new RITable(rep, "Few") { Bound = new(210, 60, 400, 90) },
            new RILabel(rep, "After") { Bound = new(36, 100, 100, 114) },
            new RISubreport(rep, "None") { Bound = new(36, 120, 400, 160) },
            new RILabel(rep, "End") { Bound = new(36, 170, 100, 184) });
        var dev = new Recorder();
        rep.Run(dev);
        // g is the growth of the 10-row table; the 3-row table beside it grows less, and After,
        // below both, moves by g, the larger growth.
        double g = tab.GetActualHeight() - 30;
        Assert.Equal(100 + g, dev.Find("After").YMin, 6);
        // The subreport over the empty list loses its 40-high band (120 to 160), so End moves down
        // by g and then up by 40.
        Assert.Equal(170 + g - 40, dev.Find("End").YMin, 6);                  // the band of no rows takes no room
    }

    public class Pic { [Rep] public Figure Shape { get; set; } }

    [Fact]
    public void TableColumns_FromRepMembers()
    {
        var cols = RITable.MakeColumns(typeof(Hole));
        Assert.Equal(["Diameter", "Kind"], cols.Select(a => a.Field));
        Assert.Equal(["Dia", "Kind"], cols.Select(a => a.Name));
        var rep = MakeReport(2);
        var tab = new RITable(rep, "Holes") { Bound = new(0, 0, 200, 50) };
        tab.Cols.Add(new RITable.Column { Field = "Kind", Width = 50 });
        tab.Cols.Add(new RITable.Column { Field = "Diameter" });
        // Row 0 is the header: Kind takes its set width of 50, and Diameter, with no width, fills
        // the rest of the 200-wide table, from 50 to 200.
        Assert.Equal(new Bound2(50, 0, 200, tab.HeaderHeight), tab.GetCellRect(0, 1));
        rep.Source["Pics"] = new List<Pic> { new() };                         // a picture column: AspectRatio times its width high
        var pics = new RITable(rep, "Pics") { Bound = new(0, 0, 200, 50) };
        pics.Cols.Add(new RITable.Column { Field = "Shape" });
        // Row 1 is the first data row; a picture cell 200 wide comes out 150 high.
        Assert.Equal(150, pics.GetCellRect(1, 0).Height, 6);
    }

    [Fact]
    public void Subreport_CopiesBandPerRow_InColumns()
    {
        var rep = MakeReport(3);
        // The band is 20 high (100 to 120) with 2 columns, so 3 rows need two bands, 40 in all.
        var sub = new RISubreport(rep, "Holes") { Bound = new(0, 100, 200, 120), Columns = 2 };
        rep.Items.Add(sub);
        var f = new RIField(rep, "Holes[0].Kind") { Bound = new(10, 100, 90, 115) };
        sub.Items.Add(f);
        // Adding the field to the subreport's Items makes the subreport its Envelope.
        Assert.Same(sub, f.Envelope);
        Assert.Equal(40, sub.GetActualHeight());
        var dev = new Recorder();
        // Render returns the bottom y, 100 + 40. Rows fill across first: K1 shifts 100 right into
        // the second half of the 200 width, and K2 wraps to the next band, 20 lower.
        Assert.Equal(140, sub.Render(dev, Report.EView.Flats));
        Assert.Equal(new Bound2(110, 100, 190, 115), dev.Find("K1"));
        Assert.Equal(new Bound2(10, 120, 90, 135), dev.Find("K2"));
        // Outside a run, the Mini view gives row 0's Kind, as the field's path names.
        Assert.Equal("K0", f.GetText(Report.EView.Mini));
    }

    [Fact]
    public void Template_LoadsShipped_AndRoundTrips()
    {
        // With no holes, the shipped Part template runs to one page that shows the part name and
        // "Page 1".
        var rep = Report.Load(Flux.Resources.ReportTemplates.Part);
        rep.Source = MakeReport(0).Source;
        var dev = new Recorder();
        Assert.Equal(1, rep.Run(dev));
        Assert.Contains(dev.Texts, a => a.Text == "Bracket");
        Assert.Contains(dev.Texts, a => a.Text == "Page 1");

        var file = Path.GetTempFileName();
        var sub = new RISubreport(rep, "Holes") { Bound = new(0, 0, 100, 20), Columns = 3 };
        sub.Items.Add(new RILabel(rep, "x") { TextXL = new() { [ELanguage.German] = "y" } });
        rep.Items.AddM(sub, new RIShape(rep) { Kind = RIShape.EKind.Custom, Plines = [Pline.MakeCircle(new(1, 1), 1)] });
        rep.Save(file);
        var back = Report.Load(file);
        File.Delete(file);
        Assert.Equal(rep.Items.Count, back.Items.Count);
        // The template's seventh item, a field, keeps Decimals 2 through the save and load.
        Assert.Equal(2, ((RIField)back.Items[6]).Decimals);
        var bsub = (RISubreport)back.Items[^2];
        Assert.Equal(3, bsub.Columns);
        Assert.Equal("y", ((RILabel)bsub.Items[0]).TextXL[ELanguage.German]);
        // The custom shape's circle of radius 1 comes back with area π.
        Assert.Equal(Math.PI, ((RIShape)back.Items[^1]).Plines[0].Area, 6);
    }

    [Fact]
    public void Template_KeepsALabelsLineBreaks()
    {
        var rep = new Report();
        rep.Items.Add(new RILabel(rep, "Made by\r\nFlux"));                    // as a text box gives it
        var file = Path.GetTempFileName();
        rep.Save(file);
        var back = Report.Load(file);
        File.Delete(file);
        // The CRLF pair survives the save and load unchanged.
        Assert.Equal("Made by\r\nFlux", ((RILabel)Assert.Single(back.Items)).Text);
    }

    class Sink : IModifySink
    {
        public List<object> Heard = [];
        public void Modified(object obj) => Heard.Add(obj);
    }

    /// <summary>
    /// Builds a panel class by name from the Flux assembly through reflection, even when its
    /// constructor is non-public, and calls its non-public DoAttach(false). GetUI then fills a new
    /// list that becomes both TempSet and the out set, so callers index the panel's elements in
    /// GetUI order.
    /// </summary>
    static Glob Panel(string name, object obj, out List<GElement> set)
    {
        var any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        var glob = (Glob)Activator.CreateInstance(typeof(Part).Assembly.GetType("Flux." + name, true), any, null, [obj], null);
        typeof(Glob).GetMethod("DoAttach", any).Invoke(glob, [false]);
        glob.GetUI(glob.TempSet = set = []);
        return glob;
    }

    [Fact]
    public void Designer_OffersThePartsMembers_ItsDrawingAndLayoutAsPictures()
    {
        // the designer's buttons (ReportFrame): the members of a source entry that carry [Rep], named by their tag
        static string[] Offered(Type t) => t.GetMembers(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Select(m => m.GetCustomAttributes(typeof(RepAttribute), true).OfType<RepAttribute>().FirstOrDefault()).Where(a => a != null).Select(a => ((object)a.Tag).XL()).ToArray();
        Assert.Contains(6224.XL(), Offered(typeof(Part)));
        // Every tagged member of Part and ReportSys must translate to non-empty text.
        Assert.All(Offered(typeof(Part)).Concat(Offered(typeof(ReportSys))), n => Assert.NotEmpty(n));

        var rep = MakeReport(0);
        var part = (Part)rep.Source["Part"];
        part.Dwg = new Drawing2();
        part.Dwg.Add(Pline.MakeRectangle(0, 0, 100, 50));
        var config = new CutConfig(null, "Steel", 2);
        part.Layout = new Layout(config);
        var tech = part.CutTech = new FlatTech(part.Dwg, config);            // the part's layout places its cutting (PartEditor.ShowLayout)
        // Two placements of the same cut tech in the part's layout.
        part.Layout.Children.AddM(new FlatArranger.Placement(tech, new Point2(10, 10), 0), new FlatArranger.Placement(tech, new Point2(10, 70), 0));
        var pic = new RIPicture(rep, "Part.Dwg") { Bound = new(36, 36, 236, 136) };
        rep.Items.AddM(pic, new RIThumbnails(rep, "Part.Layout") { Bound = new(36, 150, 236, 200) });
        var dev = new Recorder();
        rep.Run(dev);
        // Two figures: the drawing, and one thumbnail for the two placements of one tech,
        // captioned with the count as "Bracket x2".
        Assert.Equal(2, dev.Figures);                                         // the drawing, one thumbnail
        Assert.Contains(dev.Texts, a => a.Text == "Bracket x2");
        Assert.DoesNotContain(dev.Texts, a => a.Text.StartsWith('['));        // no placeholders

        // the picture's own panel: its edits reach the picture through Hub.Modified (RIPictureGlob)
        var sink = new Sink();
        Hub.Watch(sink, pic);
        Panel("RIPictureGlob", pic, out _);
        Panel("PicturePropsGlob", pic.Props, out var set);
        // set[0] is Padding and set[1] is Frame; each edit reports the picture itself, not its
        // Props, so the sink hears pic twice.
        set[0].Value = 5.0;
        set[1].Value = true;
        Assert.Equal((5.0, true), (pic.Props.Padding, pic.Props.Frame));
        Assert.Equal([pic, pic], sink.Heard);
        Hub.Unwatch(sink);
    }

    [Fact]
    public void ReportAndItemPanels_TellHubModified()
    {
        var rep = MakeReport(0);
        var label = new RILabel(rep, "Name:") { Bound = new(36, 36, 100, 50) };
        rep.Items.Add(label);
        var sink = new Sink();
        Hub.Watch(sink, label);
        Panel("ReportGlob", rep, out var set);                                // the report's panel relays to its items
        // A stroke width set on the report's panel reaches the label, and the sink hears the label
        // once from each panel.
        set.Single(e => e.Tag == EGTag.RIStrokeWidth).Value = 2.0;
        Panel("RItemGlob", label, out set);
        set.Single(e => e.Tag == EGTag.RIStrokeWidth).Value = 3.0;
        Assert.Equal([label, label], sink.Heard);
        Hub.Unwatch(sink);
    }

    [Fact]
    public void Barcode_SymbolsAreElevenModules()
    {
        // "Ab 1~" gives start, five data symbols, checksum and stop, which is eight symbols. Each
        // symbol is 11 modules and the stop adds 2 more, so the widths total 90.
        var w = Code128.GetWidths("Ab 1~");
        Assert.Equal(11 * (5 + 3) + 2, w.Sum());
        // Code B start 104, then each character's value in set B. The checksum is the start value
        // plus each data value times its position 1 to 5, taken mod 103, and the stop is 106.
        Assert.Equal([104, 33, 66, 0, 17, 94, (104 + 33 + 2 * 66 + 0 + 4 * 17 + 5 * 94) % 103, 106], Code128.GetSymbols("Ab 1~"));
    }
}
