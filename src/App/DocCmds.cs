using System.Windows.Input;

namespace Flux;

/// <summary>The commands the start adds (as it adds Undo's), after every editor's and agent's own: new, open and save
/// of the main command strip and the Ctrl keys, the application settings (which the editors' Settings menus pass on),
/// and the strip commands that are other names of what a first-commit method does</summary>
public static class DocCmds
{
    /// <summary>What the open dialog offers: the documents and the kinds FX.LoadPart reads</summary>
    static readonly string[] OpenFilters =
        ["Flux documents, drawings and models|*.fx;*.fxdiag;*.fxjob;*.fxlyt;*.dxf;*.geo;*.wzg;*.obj;*.mesh;*.3d;*.igs;*.iges;*.stp;*.step;*.sat;*.x_t;*.sldprt;*.xml;*.tdata;*.pdg",
         "All files|*.*"];

    public static bool HandleCmd(ECmd cmd, object[] data)
    {
        var pe = PartEditor.Current;
        switch (cmd)
        {   case ECmd.MainNew or ECmd.FNew:   New(); break;
            case ECmd.FOpen:                  Open(); break;
            case ECmd.Document:               DocumentMenu(); break;
            case ECmd.LaserNew:               Hub.Edit(new NestJob(new CutConfig(CutMachine.Default, FX.Env.RecentMatl, FX.Env.RecentThickness))); break;
            // (the settings menus of the editors and agents pass their "application settings" choice on)
            case ECmd.Setup or ECmd.AppSettings or ECmd.Settings or ECmd.PartSettings or ECmd.CmdBarConfig or ECmd.FormConfig:
                AppSettings(); break;
            case ECmd.ZoomExtents:            if (pe != null) pe.Agent.ZoomExtents(); else Lux.UIScene?.ZoomExtents(); break;
            case ECmd.Machines when pe != null:       pe.EditProps(3); break;
            case ECmd.SelectMaterial when pe != null: pe.EditProps(1); break;
            case ECmd.Show3DSketch when pe != null:   pe.ShowModel(); break;
            case ECmd.Exit when pe != null:           pe.ShowDrawing(); break;
            case ECmd.JobEdit when pe?.Part.Layout != null: Hub.Edit(pe.Part.Layout); break;
            case ECmd.WriteCode:              return FX.IssueCmd(ECmd.GenerateCode, data);
            case ECmd.SaveCode:               return FX.IssueCmd(ECmd.ViewCode, data);
            case ECmd.Properties:             return FX.IssueCmd(ECmd.Settings, data);
            case ECmd.CutConditions:          return FX.IssueCmd(ECmd.MCSettings, data);
            case ECmd.Display:                return FX.IssueCmd(ECmd.DisplaySettings, data);
            default:                          return false;
        }
        return true;
    }

    /// <summary>Ctrl+N new part, Ctrl+O open, Ctrl+S save, Ctrl+Z undo, Ctrl+Y redo, Ctrl+A select all</summary>
    public static bool KeyWatch(Key key)
    {
        if (!UI.CtrlPressed || UI.ShiftPressed)
            return false;
        Action action = key switch
        {   Key.N => New,
            Key.O => Open,
            Key.S => () => Save(false),
            Key.Z => () => FX.IssueCmd(ECmd.Undo),
            Key.Y => () => FX.IssueCmd(ECmd.Redo),
            Key.A => () => Current?.HandleEditCmd(EEditCmd.SelectAll, true),
            _     => null
        };
        if (action == null)
            return false;
        BA.Post(action);
        return true;
    }

    /// <summary>The editor of the active tab</summary>
    static IFluxDocEditor Current => DocumentTab.It?.Current;

    // (the WPF windows are reached from methods of their own: the tests run the commands without WPF)
    static void AppSettings() => SheafEdit.Run(SheafEdit.EPreset.App, null);

    static void DocumentMenu()
    {
        switch (UI.PickOne(EGTag.Open, EGTag.Save, EGTag.SaveAs, EGTag.Separator, EGTag.Cancel))
        {   case EGTag.Open:   Open(); break;
            case EGTag.Save:   Save(false); break;
            case EGTag.SaveAs: Save(true); break;
        }
    }

    public static void New() => Hub.Edit(NewPart());

    /// <summary>Opens the files the user picks, each in its editor</summary>
    public static void Open()
    {
        if (FX.GetOpenFilenames(null, FileDialog.EPath.Open, out var files, OpenFileThumbnails.Render, OpenFilters))
            foreach (var doc in files.Select(Load).Where(a => a != null))
                Hub.Edit(doc);
    }

    /// <summary>Saves the active document under its name, else (or asNew) under one the user picks (as the editors'
    /// Closing do)</summary>
    public static void Save(bool asNew)
    {
        var ed = Current;
        if (ed != null && (!asNew && ed.Save() || ed.SaveAs() != null))
            DocumentTab.It.UpdateTab();
    }

    /// <summary>The document of the file, by its kind (a nest job, a layout, else a part); null, with a message, if the
    /// file cannot be read</summary>
    public static object Load(string file)
    {
        try
        {   return Path.GetExtension(file).ToLowerInvariant() switch
            {   ".fxjob" or ".fxjobdiag" => NestJob.LoadFX(file) ?? throw new FormatException("not a nest job"),
                ".fxlyt" or ".fxlytdiag" => Layout.Load(file) ?? throw new FormatException("not a layout"),
                _                        => FX.LoadPart(file),
            };
        }
        catch (Exception e)
        {   FX.Out(EOut.Error, "{0}: {1}", file, e.Message);
            return null;
        }
    }

    /// <summary>The document of the file named on the command line, else (none, or not readable) a new part</summary>
    public static object OpenStart(string[] args)
        => (args.FirstOrDefault() is string file ? Load(file) : null) ?? NewPart();

    /// <summary>A new part with an empty drawing on the layers set as default</summary>
    public static Part NewPart()
    {   var dwg = new Drawing2();
        if (FX.Settings.Dwg.Layers.DwgLayers is { Length: > 0 } layers)
        {   dwg.Layers.Clear();
            foreach (var layer in layers)
                dwg.Layers.Add(BA.Clone(layer));
            dwg.CurrentLayer = dwg.Layers[0];
        }
        return new Part { Dwg = dwg };
    }
}
