using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux.Controls;

/// <summary>A flat tool bar for a row of toggle and radio buttons inside a panel: no overflow button, no grip.</summary>
public class FToolBar : ToolBar
{
    public FToolBar()
    {
        Background = Brushes.Transparent;
        ToolBarTray.SetIsLocked(this, true);
        Loaded += (_, _) =>
        {
            if (Template?.FindName("OverflowGrid", this) is FrameworkElement overflow)
                overflow.Visibility = Visibility.Collapsed;
            if (Template?.FindName("MainPanelBorder", this) is FrameworkElement border)
                border.Margin = new Thickness(0);
        };
    }
}
