using System.Windows;

namespace Flux;

/// <summary>The program's start: loads the settings, creates the main window with its satellites, registers the
/// document editors and opens the file named on the command line (else a new empty part)</summary>
public class App : Application
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = new App();
        UI.App = app;
        app.Resources.MergedDictionaries.Add((ResourceDictionary)LoadComponent(new Uri("/Flux;component/App/SliderTemplates.xaml", UriKind.Relative)));
        app.Activated += (_, _) => UI.AppActive = true;
        app.Deactivated += (_, _) => UI.AppActive = false;
        FX.LoadSettings();
        FX.AddCmdHandler(Undo.HandleCmd);
        FX.AddCmdHandler(DocCmds.HandleCmd);
        KeyNotify.Listen(KeyNotify.EClient.Cmds, DocCmds.KeyWatch);
        var main = new MainWindow();
        UI.Init(main);
        FX.OutHook = MConsole.Print;
        RegisterEditors();
        app.Exit += (_, _) => FX.SaveSettings();
        main.Loaded += (_, _) => { main.ShowSatellites(); Hub.Edit(DocCmds.OpenStart(args)); };
        app.Run(main);
    }

    /// <summary>An editor for each kind of document the program opens through Hub.Edit (a document's tab is added and
    /// activated; an NC program opens in the text editor; a bend mount's inventory in the tool dialog), and the bend-tool
    /// dialogs Hub.RunDialog opens</summary>
    static void RegisterEditors()
    {   Hub.RegisterEditor(doc => doc is ProgOutput { Kind: ProgOutput.EKind.Code or ProgOutput.EKind.BNCCode, OutputFile: not null } po && EditCode(po));
        Hub.RegisterEditor(doc => AddTab(doc switch
           {   Part part       => new PartEditor(part),
               Drawing2 dwg    => new PartEditor(new Part { Dwg = dwg }),
               Model3 model    => new PartEditor(new Part { Model = model }),
               NestJob job     => new JobEditor(job),
               Layout lay      => new LayEditor(lay),
               KB40Pallet pal  => new KB40Editor(pal),
               _               => null
           }));
        Hub.RegisterEditor(BToolDlg.EditInventory);
        Hub.RunDialog = BToolDlg.Runner(Hub.RunDialog);
    }

    static bool EditCode(ProgOutput po)
    {   FTextEditor.Open(po.OutputFile, new FTPanel(), "NC Code|*" + Path.GetExtension(po.OutputFile));
        return true;
    }

    static bool AddTab(IFluxDocEditor editor)
    {   if (editor == null)
            return false;
        DocumentTab.It.Add(editor);
        return true;
    }
}
