/*
 * Tests a layered settings store: a SheafHolder keeps a name, an optional dictionary of SH keys
 * and an optional parent, and a Sheaf reads through that holder, then its parents, then the key's
 * default, while Set writes into the holder it wraps. The tests check inheritance and aliases,
 * pruning of values equal to what would be inherited, the text save and load round trip, and
 * settings files on disk. The machine's settings file and FX.SettingsFile are static, shared
 * state, so the tests that change them restore them in finally blocks.
 */
using System.IO;
using System.Text;
using Geo3D;

namespace Flux.Tests;

public class SheafTests
{
    /// <summary>
    /// Builds a dictionary from pairs; ToDictionary throws on a repeated key, so each test lists a
    /// key once.
    /// </summary>
    static Dictionary<SH, object> D(params (SH, object)[] kv) => kv.ToDictionary(a => a.Item1, a => a.Item2);

    [Fact]
    public void InheritsFromParentAndOverridesLocally()
    {
        var top = new SheafHolder("machine", D((SH.PartGap, 3f), (SH.InnerCCW, true)));
        var page = new SheafHolder("page", null, top);
        var sheaf = new Sheaf(page);

        Assert.Equal(3f, sheaf.GetF(SH.LaserProcess_PartGap));                 // alias reads the same key
        Assert.True(sheaf.GetB(SH.App_InnerCCW));
        // GetSource names the holder a value was found in, and the test expects null when the
        // value is only the key's default.
        Assert.Same(top, sheaf.GetSource(SH.PartGap));
        Assert.Equal(0.3f, sheaf.GetF(SH.WirejointWidth));                     // key's default
        Assert.Null(sheaf.GetSource(SH.WirejointWidth));

        // Set writes into page, the wrapped holder, so page now shadows top for PartGap while top
        // keeps 3.
        sheaf.Set(SH.PartGap, 4f);
        Assert.Equal(4f, sheaf.GetF(SH.PartGap));
        Assert.Same(page, sheaf.GetSource(SH.PartGap));
        Assert.Equal(3f, new Sheaf(top).GetF(SH.PartGap));                      // parent untouched
        // Parsing the short name gives the prefixed member, so SH.WirejointWidth and
        // SH.WireJoint_WirejointWidth share one value.
        Assert.True(Enum.TryParse("WirejointWidth", out SH key) && key == SH.WireJoint_WirejointWidth);
    }

    [Fact]
    public void RebaseDropsValuesEqualToInherited()
    {
        var top = new SheafHolder("book", D((SH.PartGap, 3f), (SH.AppRadius, 1f)));
        // Trace: PartGap 3.0 matches top's 3f although it is a double, WirejointWidth 0.3f matches
        // the key's default, and ConstPower false is expected to match its default, so these three
        // go; AppRadius 2 differs from top's 1 and PierceTool inherits nothing, so these two stay
        // in page's dictionary.
        var page = new SheafHolder("page", D((SH.PartGap, 3.0), (SH.AppRadius, 2f), (SH.WirejointWidth, 0.3f),
                                             (SH.ConstPower, false), (SH.PierceTool, "T1")), top);
        ((ISheafSite)top).Rebase(page);
        Assert.Equal([SH.AppRadius, SH.PierceTool], page.SHDict.Keys.Order());

        var dict = D((SH.AppRadius, 1f), (SH.PierceTool, "T1"));                   // static form on a dictionary
        // The dictionary is checked against this holder's whole chain, including the holder's own
        // PierceTool "T1" and top's AppRadius 1, so both entries go.
        Sheaf.Rebase(new SheafHolder("", D((SH.PierceTool, "T1")), top), dict);
        Assert.Empty(dict);
    }

    [Fact]
    public void SaveLoadRoundTrip()
    {
        var top = new SheafHolder("machine", D((SH.AppLength, 7f)));
        var site = new SheafHolder("page", null, top);
        var sheaf = new Sheaf(site);
        sheaf.Set(SH.LaserProcess_PartGap, 2.5f);
        sheaf.Set(SH.ConstPower, true);
        sheaf.Set(SH.PierceTool, "a\\b\nc = d");
        sheaf.Set(SH.SheetLoad, Sheaf.ESheetLoad.Profile);
        sheaf.Set(SH.PierceOrient, new short[] { 1, 0, 1 });
        sheaf.Set(SH.CornerRoundingRadius, new DRange(0.5, 2));
        sheaf.Set(SH.PCLaserFocus, new[] { Sheaf.EFilm.Top, Sheaf.EFilm.Both });

        var local = new StringWriter();
        // With true only the values site holds itself are written, so top's AppLength is left out;
        // with false inherited values are written too.
        sheaf.Save(local, true);
        var full = new StringWriter();
        sheaf.Save(full, false);
        Assert.Contains("PartGap = 2.5", local.ToString());
        Assert.DoesNotContain("LaserProcess_", local.ToString());
        Assert.DoesNotContain("AppLength", local.ToString());
        Assert.Contains("AppLength = 7", full.ToString());

        var dict = new Dictionary<SH, object>();
        // A comment line and an unknown key are placed before the saved text; Load is expected to
        // skip both and keep the seven values set above.
        var text = "# profile\nBogus = 1\n" + local;
        Sheaf.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)), dict);
        Assert.Equal(7, dict.Count);
        var back = new Sheaf(new SheafHolder("loaded", dict));
        Assert.Equal(2.5f, back.GetF(SH.PartGap));
        Assert.True(back.GetB(SH.ConstPower));
        Assert.Equal("a\\b\nc = d", back.GetS(SH.PierceTool));
        Assert.Equal(Sheaf.ESheetLoad.Profile, back.Get<Sheaf.ESheetLoad>(SH.SheetLoad));
        Assert.Equal(new short[] { 1, 0, 1 }, back.Get<short[]>(SH.PierceOrient));
        var r = back.Get<DRange>(SH.CornerRoundingRadius);
        Assert.Equal((0.5, 2.0), (r.Min, r.Max));
        Assert.Equal([Sheaf.EFilm.Top, Sheaf.EFilm.Both], back.Get<Sheaf.EFilm[]>(SH.PCLaserFocus));

        var again = new StringWriter();                                          // converted values save the same
        back.Save(again, true);
        Assert.Equal(local.ToString(), again.ToString());
    }

    [Fact]
    public void MachineDefaultsAreTheSettingsAsShipped()
    {
        var mc = Machine.Get("1", justDescribe: true);
        var shipped = File.ReadAllBytes(Path.Combine(FX.DataDir, "mc", "1", "settings.curl"));
        try
        {   mc.FullSettings.Set(SH.RapidFeed, 1234f);                            // edited in the machine settings dialog
            using (var w = new StreamWriter(BA.OpenWrite(mc.SettingsFile)))      // and saved as the job editor saves it
                mc.FullSettings.Save(w, true);
            // FactoryDefaults is expected to keep the shipped value, not the 1234 just saved, so
            // RapidFeed reads 60000.
            mc.SHDict = new Dictionary<SH, object>(mc.FactoryDefaults);        // the dialog's "Restore machine defaults"
            Assert.Equal(60000f, new Sheaf(mc).GetF(SH.RapidFeed));
        }
        finally { File.WriteAllBytes(Path.Combine(FX.DataDir, "mc", "1", "settings.curl"), shipped); }
    }

    [Fact]
    public void DefaultLayersKeepTheirColoursInTheSettingsFile()
    {
        var file = Path.GetTempFileName();
        FX.SettingsFile = file;
        try
        {
            Color32[] colours = [new(255, 128, 0), new(0x800000FF)];
            FX.Settings.Dwg.Layers.DwgLayers = [new("Cut", colours[0]), new("Marks", colours[1], ELType.Dashed0)];   // LayersDlg.OnDefault
            FX.SaveSettings();
            FX.LoadSettings();                                          // the next start; App.NewPart copies them
            Assert.Equal(colours, FX.Settings.Dwg.Layers.DwgLayers.Select(a => a.Color));
            Assert.Equal(ELType.Dashed0, FX.Settings.Dwg.Layers.DwgLayers[1].LineType);
        }
        finally
        {
            File.Delete(file);
            FX.SettingsFile = null;
            // Removing the DwgLayers key keeps these layers out of later tests, which share
            // FX.Settings.
            FX.Settings.Site.SHDict.Remove(SH.DwgLayers);
        }
    }
}
