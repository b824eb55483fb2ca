using System.Reflection;

namespace Flux.Tests;

/// <summary>The frame's document jobs: views of a part, commands of the strips, new/open/save, loading, thumbnails and
/// the NC licence check, through the first-commit code where it runs without WPF</summary>
public class DocumentTests
{
    static readonly Assembly Flux = typeof(Part).Assembly;
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// This creates a program type by its name under "Flux.", non-public constructors included. An
    /// unknown name throws instead of giving null.
    /// </summary>
    static object New(string name, params object[] args) => Activator.CreateInstance(Flux.GetType("Flux." + name, true), Any, null, args, null);

    static List<GElement> Panel(Glob glob)
    {
        var set = new List<GElement>();
        // GetUI fills the list held in TempSet, so TempSet is set first.
        glob.GetUI(glob.TempSet = set);
        return set;
    }

    /// <summary>An editor of the part made current in the view, as PartEditor.Activate and the Skin setter leave it
    /// (their agents reach the viewport, so the test sets what they set)</summary>
    static PartEditor Editing(Part part, EPartView view)
    {
        var editor = new PartEditor(part);
        typeof(PartEditor).GetField("mSkin", Any).SetValue(editor, view);
        // Current is static. Each test that sets it clears it in finally, or later tests would
        // find this editor.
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
        // None of the flat cut, the layout or the bending writer lists an output.
        Assert.Empty(cut.Outputs.Concat(lay.Outputs).Concat(bend.Outputs));
        Assert.Empty(Directory.GetFiles(dir));
        Directory.Delete(dir, true);
    }

    // ---- Commands and keys: the start's handler after the editors' and agents' own ----

    [Fact]
    public void StripCommands_GoToTheMethodsThatDoThem()
    {
        var seen = new List<ECmd>();
        // The agent takes only the commands DocCmds turns the strip's ones into. Returning false
        // passes a command on.
        bool Agent(ECmd cmd, object[] data) { seen.Add(cmd); return cmd is ECmd.GenerateCode or ECmd.ViewCode or ECmd.Settings; }
        FX.AddCmdHandler(DocCmds.HandleCmd);                                            // as App.Main adds it
        FX.AddCmdHandler(Agent);                                                        // as an agent adds its own
        try
        {
            // The agent, added last, is asked first. WriteCode falls through to DocCmds, which
            // issues GenerateCode for the agent, so each pair lands in seen in turn.
            Assert.True(FX.IssueCmd(ECmd.WriteCode));                                   // the part layout view's strip
            Assert.True(FX.IssueCmd(ECmd.SaveCode));
            Assert.True(FX.IssueCmd(ECmd.Properties));
            Assert.Equal([ECmd.WriteCode, ECmd.GenerateCode, ECmd.SaveCode, ECmd.ViewCode, ECmd.Properties, ECmd.Settings], seen);

            Editing(Channel(), EPartView.Model);                                        // ModelAgent's ZoomExtents
            // The extents are 200 × 100, zoomed in 5 times, so ZoomExtents has something to undo.
            var scene = Lux.UIScene = new Scene(new GroupVModel("part", []), new Bound2(0, 0, 200, 100));
            scene.ZoomFactor = 5;
            Assert.True(FX.IssueCmd(ECmd.ZoomExtents));                                 // PartEditAgent.ZoomExtents
            Assert.Equal(1, scene.ZoomFactor, 6);
            // No handler answers Alloc, so IssueCmd reports false.
            Assert.False(FX.IssueCmd(ECmd.Alloc));                                      // nothing in the program does it
        }
        finally
        {   FX.RemoveCmdHandler(Agent);
            // The handlers, the scene and the editor are all static. They are cleared here so
            // later tests see none of them.
            FX.RemoveCmdHandler(DocCmds.HandleCmd);
            Lux.UIScene = null;
            typeof(PartEditor).GetProperty(nameof(PartEditor.Current)).SetValue(null, null);
        }
    }

    // ---- Start, open and save ----

    [Fact]
    public void Start_AMissingOrUnreadableJobLayoutOrPartIsReported_AndANewPartOpens()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var bad = Path.Combine(dir, "bad.fxlyt");
        File.WriteAllText(bad, "FXLYT 1\nSheet 1 x\n");
        File.WriteAllText(Path.Combine(dir, "torn.fx"), "not a part\n");
        var said = new List<string>();
        FX.OutHook = (kind, text, args) => said.Add(string.Format(text, args));   // as MConsole.Out
        try
        {
            // A job that does not exist, and a layout and a part that cannot be read. Each is
            // reported, and a new empty part opens instead.
            foreach (var file in new[] { Path.Combine(dir, "gone.fxjob"), bad, Path.Combine(dir, "torn.fx") })
            {   var doc = Assert.IsType<Part>(DocCmds.OpenStart([file]));
                Assert.NotNull(doc.Dwg);
                Assert.StartsWith(file, said[^1]);
            }
            // Exactly one message per file.
            Assert.Equal(3, said.Count);
        }
        finally { FX.OutHook = null; Directory.Delete(dir, true); }
    }

    [Fact]
    public void PartSave_ANamedPartSavesToItsFileWithoutAsking_AReadOnlyOneRefuses()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var part = Channel();
        part.Info.FileName = Path.Combine(dir, "p.fx");
        Assert.True(part.Save());                                                       // PartEditor.Closing's "Yes"
        Assert.False(part.IsDirty);
        // Read back from the file the save wrote.
        Assert.Equal(2, FX.LoadPart(part.Info.FileName).Thickness);
        // CannotSave makes Save refuse even though the part has a file name.
        part.Info.CannotSave = true;
        Assert.False(part.Save());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Open_AnOBJIsReadIntoAModel_AKernelFormatWithoutTheKernelIsReportedUnread()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var obj = Path.Combine(dir, "roof.obj");
        // Four vertices and one quad face.
        File.WriteAllText(obj, "v 0 0 0\nv 100 0 0\nv 100 50 20\nv 0 50 20\nf 1 2 3 4\n");
        var said = new List<string>();
        FX.OutHook = (kind, text, args) => said.Add(string.Format(text, args));   // as MConsole.Out
        try
        {
            var part = Assert.IsType<Part>(DocCmds.Load(obj));                             // the open dialog's choice
            var mesh = Assert.IsType<E3Mesh>(Assert.Single(part.Model.Entities)).Mesh;
            Assert.Equal(4, mesh.Pts.Count);
            Assert.Equal(6, mesh.Tris.Count);                                                // the quad in two triangles
            // The display name is the file name without its extension. A file just read is not
            // dirty.
            Assert.Equal(("roof", obj, false), (part.DisplayName, part.Info.SrcFilename, part.IsDirty));
            Assert.Empty(said);

            Assert.Null(FX.LoadPart(Path.Combine(dir, "box.stp")));                         // the CAD kernel's stand-in reads nothing
            Assert.StartsWith(Path.Combine(dir, "box.stp"), Assert.Single(said));
        }
        finally { FX.OutHook = null; Directory.Delete(dir, true); }
    }

    [Fact]
    public void InsertIntoALayout_ATornPartFileIsReadAsNone()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "torn.fx");
        File.WriteAllText(file, "FLUXPART 1\nPLINE|0\n");                               // cut after its first entity's layer
        var said = new List<string>();
        FX.OutHook = (kind, text, args) => said.Add(string.Format(text, args));         // as MConsole.Out
        try
        {   Assert.Null(FX.LoadPart(file, Part.EFXLoadFlags.Base, null));               // as LayEditor.InsertParts loads it (its body reaches MsgBox, WPF)
            FX.Out(EOut.Error, 6251.XL(6252.XL()));                                     // null: it says so and skips it
        }
        finally { FX.OutHook = null; }
        Assert.Equal([file + ": cannot be read as a part, drawing or model", "A part cannot be placed"], said);
    }

    [Fact]
    public void Save_ANameWithABraceIsPrintedAsItIs_TheEditorsSaveAndGoOn()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var part = Channel();
        // The hook passes text through string.Format with args, so a path must come as an
        // argument. Inside the format text, its "{1}" would be read as a placeholder.
        part.Info.FileName = Path.Combine(dir, "a{1}.fx");
        var job = new NestJob(new CutConfig(null, "Steel", 2)) { Name = "T", Filename = Path.Combine(dir, "job{1}.fxjob") };
        var lay = new Layout(new CutConfig(null, "Steel", 2)) { Filename = Path.Combine(dir, "lay{1}.fxlyt") };
        Assert.True(new Part { Dwg = new Drawing2(), Thickness = 2 }.SaveFX(Path.Combine(dir, "roof{1}.fx")));
        var said = new List<string>();
        FX.OutHook = (kind, text, args) => said.Add(string.Format(text, args));         // as MConsole.Out
        try
        {   // Ctrl+S and the Document menu's Save: DocCmds.Save calls the active tab's editor's Save (DocumentTab is WPF)
            Assert.True(new PartEditor(part).Save() && new JobEditor(job).Save() && new LayEditor(lay).Save());
            var roof = FX.LoadPart(Path.Combine(dir, "roof{1}.fx"), Part.EFXLoadFlags.Base, null);   // LayEditor.InsertParts: no cutting
            FX.Out(EOut.Error, 6251.XL($"\"{roof.DisplayName}\"", 6254.XL()));
        }
        finally { FX.OutHook = null; Directory.Delete(dir, true); }
        // Each save printed its path once, braces and all.
        Assert.Equal(new[] { "a{1}.fx", "job{1}.fxjob", "lay{1}.fxlyt" }.Select(a => "Saved " + Path.Combine(dir, a)).Append("\"roof{1}\" cannot be placed"), said);
    }

    // ---- Thumbnails the open dialogs preview ----

    [Fact]
    public void Thumbnails_JobAndLayoutFilesKeepAPictureOfTheirSheet_AMeshPartIsDrawn()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var a = Path.Combine(dir, "a.fx");
        var dwg = new Drawing2();
        dwg.Add(Pline.MakeRectangle(0, 0, 60, 40));
        Assert.True(new Part { Dwg = dwg, Thickness = 2, MatlName = "Steel" }.SaveFX(a));
        var job = new NestJob(new CutConfig(null, "Steel", 2)) { Name = "T", Filename = Path.Combine(dir, "j.fxjob") };
        job.Sheets.Add(new NestSheet { Size = new Size2(300, 200), Qty = 1 });
        // Four of the part, to nest on one 300 × 200 sheet.
        job.CheckAndAddPart(a, true).part.Quantity.Max = 4;
        job.DoNesting(false, null);
        var lyt = Path.Combine(dir, "l.fxlyt");
        Assert.True(job.SaveFX(ESaveFX.None) && job.Patterns[0].Layout.SaveFX(lyt));

        foreach (var file in new[] { job.Filename, lyt })
        {   using var zip = new System.IO.Compression.ZipArchive(File.OpenRead(file));
            var bmp = zip.GetData("Thumbnail");                                         // as OpenFileThumbnails reads it
            // "BM" is the BMP signature. Width and height sit at byte offsets 18 and 22.
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal((256, 256), (BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22)));
            // The pixels start after the 14-byte file header and the 40-byte info header, at 54.
            Assert.Contains((byte)0, bmp.Skip(54));                                     // the sheet and parts in black
        }
        Assert.Equal(4, NestJob.LoadFX(job.Filename).Parts[0].Quantity.Nested);        // the documents read back
        // The layout reads back with 4 children, as 4 were nested.
        Assert.Equal(4, Layout.Load(lyt).Children.Count);

        var obj = Path.Combine(dir, "t.obj");
        File.WriteAllText(obj, "v 0 0 0\nv 100 0 0\nv 0 50 20\nf 1 2 3\n");
        // The picture is 64 × 64 on white, so any zero byte is drawing.
        var picture = FX.LoadPart(obj).MakeThumbnail(new NPoint2(64, 64), Color32.White);
        Assert.Contains((byte)0, picture.Data);                                         // the triangle, not a blank
        Directory.Delete(dir, true);
    }
}
