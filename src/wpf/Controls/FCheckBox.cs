using System.Windows;
using System.Windows.Controls;

namespace Flux.Controls;

/// <summary>A check box with its label on the right, laid out in a settings row of the given height, the label
/// colGap after the box. IsCheckedChanged fires when the user ticks or clears it.</summary>
public class FCheckBox : UserControl
{
    public FCheckBox(string label, bool isChecked, double cyRow, double colGap)
    {
        mBox = new CheckBox { IsChecked = isChecked, VerticalAlignment = VerticalAlignment.Center };
        var text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(colGap, 0, 0, 0) };
        var row = new DockPanel { Height = cyRow, LastChildFill = true }.Add(mBox, Dock.Left);
        row.Children.Add(text);
        Content = row;
        mBox.Checked += (_, _) => IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        mBox.Unchecked += (_, _) => IsCheckedChanged?.Invoke(this, EventArgs.Empty);
        // a click on the label toggles too
        text.MouseLeftButtonUp += (_, _) => { if (IsEnabled) IsChecked = !IsChecked; };
    }

    public bool IsChecked
    {
        get => mBox.IsChecked == true;
        set => mBox.IsChecked = value;
    }

    public event EventHandler IsCheckedChanged;

    readonly CheckBox mBox;
}
