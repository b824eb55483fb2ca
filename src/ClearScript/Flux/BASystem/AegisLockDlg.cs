/*
 * Builds a fixed-size window centred on its owner that shows a localized notice that the feature
 * is locked, wrapped at 400 units, with a single OK button that closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Flux;

/// <summary>The licence lock notice (Hub.RunAegisDlg): tells the user that the feature obj is not licensed here.</summary>
public class AegisLockDlg : Window
{
    public AegisLockDlg(object feature)
    {
        Title = typeof(AegisLockDlg).XL();
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // A null feature still yields a message, with an empty string as its argument.
        Message = "AegisLockDlg.Locked".XL(feature?.XL() ?? "");
        // Being both default and cancel, the button answers Enter as well as Escape.
        var ok = new Button { Content = 129.XL(), IsDefault = true, IsCancel = true, MinWidth = 64, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        ok.Click += (_, _) => DialogResult = true;
        var stack = new StackPanel { Margin = new Thickness(12), MaxWidth = 400 };
        stack.Children.Add(new TextBlock { Text = Message, TextWrapping = TextWrapping.Wrap });
        stack.Children.Add(ok);
        Content = stack;
    }

    /// <summary>The notice shown</summary>
    public string Message { get; }
}
