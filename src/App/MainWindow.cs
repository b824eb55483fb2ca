using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux;

/// <summary>The main window: the document tabs above the viewport; the command strip, tool tray, logo and message
/// console float beside it and follow it when it moves</summary>
public class MainWindow : Window
{
    public MainWindow()
    {
        Title = FX.AppName;
        Width = 1280;
        Height = 800;
        WindowState = WindowState.Maximized;
        var dock = new DockPanel { LastChildFill = true };
        var tabs = new DocumentTab();
        DockPanel.SetDock(tabs, Dock.Top);
        dock.Children.Add(tabs);
        dock.Children.Add(new LuxPanel());
        Content = dock;
        PreviewKeyDown += (_, e) => e.Handled = KeyNotify.Inject(e.Key == Key.System ? e.SystemKey : e.Key);
        LocationChanged += (_, _) => Moved();
        SizeChanged += (_, _) => Moved();
        StateChanged += (_, _) => Moved();
        Closing += (_, e) => e.Cancel = !DocumentTab.It.AllEditors.All(a => a.Closing());
    }

    /// <summary>Shows the windows placed from the main window</summary>
    public void ShowSatellites()
    {
        _ = new CmdBar();
        mLogo = new FluxLogo();
        ToolTray.Init(false);
    }

    void Moved()
    {
        CmdBar.It?.SetWindowPos();
        mLogo?.SetWindowPos();
        MConsole.SetWindowPos();
        UI.FireMainWindowMoved();
        ToolTray.Update();
    }

    FluxLogo mLogo;
}
