/*
 * Tests of application services: settings saved to and loaded from a JSON file, including a
 * [PStatic] static field, as well as command handlers, selection events, dotted-path field access
 * and cloning, and "prefix:" virtual paths mapped under the data directory. The tests change
 * shared static state (settings file, data directory, handlers, selection) and unhook or restore
 * it at the end.
 */
namespace Flux.Tests;

public class ServicesTests
{
    /// <summary>
    /// Saved and reloaded with the settings; the test sets it to 7.25, clears it, and expects 7.25
    /// back after LoadSettings.
    /// </summary>
    [PStatic] static double sRemembered = 1;

    class Inner { public Point2 Pos; public double Width { get; set; } public EUnit Unit; }
    class Outer { public Inner In = new(); Inner Hidden = new(); public int ReadOnly => 3; }

    [Fact]
    public void SettingsRoundTrip()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // The "sub" folder does not exist yet, so SaveSettings must create it.
        FX.SettingsFile = Path.Combine(dir, "sub", "settings.json");
        int fired = 0;
        EventHandler onLang = (_, _) => fired++;
        // The handler is hooked only around the language change, so fired counts that change alone
        // and not the reload.
        FX.LanguageChanged += onLang;
        FX.Env.Language = ELanguage.German;
        FX.LanguageChanged -= onLang;
        FX.Env.UIDecimals = 4;
        FX.Env.Unit = EUnit.Metric_Inch;
        FX.IO.MaxThickness = 12.5;
        FX.Notes.Set("RecentCell", "C1");
        sRemembered = 7.25;
        FX.SaveSettings();

        // Overwrites the saved values before loading; the saved Env.Unit of Metric_Inch must come
        // back as FX.DefaultUnit.
        FX.Env.UIDecimals = 1; FX.IO.MaxThickness = 1; sRemembered = 0; FX.DefaultUnit = EUnit.Metric_mm;
        FX.LoadSettings();
        Assert.Equal(1, fired);
        Assert.Equal((ELanguage.German, 4, EUnit.Metric_Inch), (FX.Env.Language, FX.Env.UIDecimals, FX.DefaultUnit));
        Assert.Equal(12.5, FX.IO.MaxThickness);
        Assert.Equal("C1", FX.Notes["RecentCell"]);
        Assert.Equal(7.25, sRemembered);

        // No file: the defaults
        FX.SettingsFile = Path.Combine(dir, "none.json");
        // A missing file resets to the defaults, for example UIDecimals 2.
        FX.LoadSettings();
        Assert.Equal(2, FX.Env.UIDecimals);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void CommandsReachTheLatestHandlerFirst()
    {
        var heard = new List<string>();
        // Second, added last, is asked first and stops a command only for Settings; ECmd.None
        // passes on to First, which sees the two extra arguments. With both removed, IssueCmd
        // returns false.
        bool First(ECmd c, object[] d) { heard.Add("first " + d.Length); return true; }
        bool Second(ECmd c, object[] d) { heard.Add("second"); return c == ECmd.Settings; }
        FX.AddCmdHandler(First);
        FX.AddCmdHandler(Second);
        Assert.True(FX.IssueCmd(ECmd.Settings));
        Assert.True(FX.IssueCmd(ECmd.None, 1, 2));
        Assert.Equal(["second", "second", "first 2"], heard);
        FX.RemoveCmdHandler(Second);
        FX.RemoveCmdHandler(First);
        Assert.False(FX.IssueCmd(ECmd.Settings));
    }

    [Fact]
    public void SelectionEvents()
    {
        int changed = 0, unchanged = 0;
        EventHandler c = (_, _) => changed++, u = (_, _) => unchanged++;
        BHub.SelectionChanged += c;
        BHub.SelectionUnchanged += u;
        object a = "a", b = "b";
        // Changes are counted as: set a, add b, toggle a off, and clear, making four. Setting a
        // again fires SelectionUnchanged instead.
        BHub.Selection = new List<object> { a };           // a list of one is the one object
        Assert.Same(a, BHub.Selection);
        BHub.Selection = a;                                // the same again
        Assert.Equal((1, 1), (changed, unchanged));
        BHub.SetSelection(b, EModifiers.Shift);             // adds
        Assert.Equal([a, b], (List<object>)BHub.Selection);
        Assert.True(BA.SelectionContains(typeof(string)));
        BHub.SetSelection(a, EModifiers.Control);           // toggles off
        Assert.Same(b, BHub.Selection);
        Assert.Equal(["b"], Hub.GetSelection<string>());
        BHub.PostClearSelection();                          // no UI thread: runs at once
        Assert.Null(BHub.Selection);
        Assert.Equal((4, 1), (changed, unchanged));
        BHub.SelectionChanged -= c;
        BHub.SelectionUnchanged -= u;
    }

    [Fact]
    public void FieldsOnDottedPaths()
    {
        var o = new Outer();
        // The dotted path reaches into the Point2 struct inside In and writes it back, and the int
        // 5 is converted to double.
        Assert.True(BA.SetField(o, "In.Pos.X", 5));          // int to double, inside a struct written back
        Assert.Equal(5, o.In.Pos.X);
        Assert.True(BA.SetField(o, "Hidden.Width", 2.5));     // non-public members too
        Assert.Equal(2.5, BA.GetField(o, "Hidden.Width"));
        Assert.True(BA.SetField(o, "In.Unit", 1));            // an int to an enum
        Assert.Equal(EUnit.Metric_Inch, o.In.Unit);
        // Missing members, a get-only property and an unconvertible string all give false; an
        // unknown path reads as null.
        Assert.False(BA.SetField(o, "In.Missing", 1));
        Assert.False(BA.SetField(o, "ReadOnly", 4));
        Assert.False(BA.SetField(o, "In.Width", "wide"));
        Assert.Null(BA.GetField(o, "Nothing.Here"));
        Assert.Equal(typeof(double), BA.GetFieldType(typeof(Outer), "In.Pos.Y"));

        // Deep copy: changing the copy's In leaves the original's In as it was.
        var copy = BA.Clone(o);                               // deep: the inner object is copied
        copy.In.Width = 9;
        Assert.NotEqual(9, o.In.Width);
    }

    [Fact]
    public void VirtualFiles()
    {
        var old = FX.DataDir;
        FX.DataDir = Directory.CreateTempSubdirectory().FullName;
        using (var w = new StreamWriter(BA.OpenWrite("ftool:sub\\ENW_1.tdata"))) w.Write("x");
        // "ftool:" maps to FoldTools under DataDir; a backslash path is accepted, and EnumFiles
        // returns it with forward slashes.
        Assert.True(File.Exists(Path.Combine(FX.DataDir, "FoldTools", "sub", "ENW_1.tdata")));   // where the tool inventory adds tools
        Assert.Equal(["ftool:sub/ENW_1.tdata"], BA.EnumFiles("ftool:", ".tdata"));
        Assert.Equal("ENW_1", FX.GetFileNameWithoutExtension("ftool:sub/ENW_1.tdata"));
        // A file that does not exist opens as null.
        Assert.Null(BA.OpenRead("mc:none.txt"));
        BA.DeleteFile("ftool:sub/ENW_1.tdata");
        Assert.False(BA.ExistsRead("ftool:sub/ENW_1.tdata"));
        Directory.Delete(FX.DataDir, true);
        FX.DataDir = old;
    }
}
