using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux.Controls;

/// <summary>A text box for typing a value over the shown one: entering it by tab or click selects the whole text.</summary>
public class FXTextBox : TextBox
{
    public FXTextBox()
    {
        GotKeyboardFocus += (_, _) => SelectAll();
        // a click that gives the focus should not place the caret (which would undo the selection)
        PreviewMouseLeftButtonDown += (_, e) =>
        {
            if (IsKeyboardFocusWithin) return;
            Focus();
            e.Handled = true;
        };
    }
}
