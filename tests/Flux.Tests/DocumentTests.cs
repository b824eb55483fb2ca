using System.Reflection;

namespace Flux.Tests;

/// <summary>The frame's document jobs: views of a part, commands of the strips, new/open/save, loading, thumbnails and
/// the NC licence check, through the first-commit code where it runs without WPF</summary>
public class DocumentTests
{
    static readonly Assembly Flux = typeof(Part).Assembly;
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    static object New(string name, params object[] args) => Activator.CreateInstance(Flux.GetType("Flux." + name, true), Any, null, args, null);

    static List<GElement> Panel(Glob glob)
    {
        var set = new List<GElement>();
        glob.GetUI(glob.TempSet = set);
        return set;
    }

    /// <summary>An editor of the part made current in the view, as PartEditor.Activate and the Skin setter leave it
    /// (their agents reach the viewport, so the test sets what they set)</summary>
    static PartEditor Editing(Part part, EPartView view)
    {
        var editor = new PartEditor(part);
        typeof(PartEditor).GetField("mSkin", Any).SetValue(editor, view);
        typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, editor);
        return editor;
    }

    static Part Channel()
    {
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 200, 152.8));
        foreach (var y in new[] { 28.2, 124.6 })
            dwg.Entities.Add(new E2Bendline([new Point2(0, y), new Point2(200, y)], Math.PI / 2, 2, 2) { KFactor = 0.4 });
        return new Part { Dwg = dwg, Thickness = 2, Model = SheetFolder.Fold(dwg, 2) };
    }

    // ---- Views: the names other parts of the program give a view are the view they run in ----

    [Fact]
    public void ViewNames_TheModelViewShowsTheUnfoldRows_AndEachNameMakesItsViewsAgent()
    {
        var part = Channel();
        var editor = Editing(part, EPartView.Model);
        try
        {
            var rows = Panel((Glob)New("E3FlexGlob", part.Model.Flexes.First()));         // gated on Skin == Unfold
            Assert.Contains(rows, e => e.Tag == EGTag.KFactor);

            var make = typeof(PartEditor).GetMethod("MakeAgent", Any);
            Assert.Equal("ModelAgent", make.Invoke(editor, [EPartView.Unfold]).GetType().Name);     // E3PlaneGlob's TmpSkin
            Assert.Equal("ModelAgent", make.Invoke(editor, [EPartView.SOLIDZ]).GetType().Name);     // FToolInventoryDlg
            Assert.Equal("DwgAgent", make.Invoke(editor, [EPartView.DXF]).GetType().Name);
            Assert.Equal(["Model", "Drawing"], editor.DocSkins);                                     // shown by their own names
        }
        finally { typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null); }
    }

    // ---- Licence: no NC while the machine may not have it ----

    [Fact]
    public void NC_TheWritersWriteNoProgramWhileTheMachineMayNotHaveIt()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var mc = new CutMachine { SHDict = [] };
        var config = new CutConfig(mc, "Steel", 2, new LaserDBPage(new LaserDBBook(mc), 1));
        Assert.False(mc.IsNCAllowed);                                                   // the licence stand-in refuses
        var part = Channel();
        part.Info.FileName = Path.Combine(dir, "p.fx");
        var cut = part.CutTech = new FlatTech(part.Dwg, config);
        cut.GenAllOutputs();
        var lay = new Layout(config) { Filename = Path.Combine(dir, "l.fxlyt") };
        lay.GenAllOutputs();                                                            // the layout view's Generate Code
        var bend = new BendTech(part, new BendMachine());
        bend.Settings.Outputs.BendCodeDestination = dir;
        bend.GenAllOutputs(false);                                                      // PartEditor.ShowBending
        Assert.Empty(cut.Outputs.Concat(lay.Outputs).Concat(bend.Outputs));
        Assert.Empty(Directory.GetFiles(dir));
        Directory.Delete(dir, true);
    }
}
