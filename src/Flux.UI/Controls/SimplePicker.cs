using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Flux;

/// <summary>A borderless pick list at the mouse: click an item (or type its number and Enter) to choose it, Escape to leave.
/// Items are texts or FTextBlocks, laid out in nColumns columns. With StaysOpen a click reports the item (Clicked) and the list stays.</summary>
public class SimplePicker : Window
{
    /// <summary>
    /// nDefault is highlighted and stays the Selection until an item is chosen; a value outside the
    /// items highlights nothing. nColumns 0 is taken as one column.
    /// </summary>
    public SimplePicker(IEnumerable<object> choices, int nDefault, uint nColumns = 1)
    {
        Selection = nDefault;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Background = Theme.ScreenBgrd.ToBrush();
        var pos = BA.GetMousePos(null);
        (Left, Top) = (pos.X, pos.Y);
        mGrid = new UniformGrid { Columns = (int)Math.Max(1, nColumns), Margin = new Thickness(4) };
        foreach (var item in choices)
        {   var n = mItems.Count;
            var cell = new Border { Padding = new Thickness(4, 1, 8, 1), Background = Brushes.Transparent, Child = Render(item) };
            if (n == nDefault) cell.Background = FBrush.CtrlSelBgrd;
            // Each handler keeps the index its item got when added, so it reports that item's
            // place in the list.
            cell.MouseEnter += (_, _) => Entered?.Invoke(n);
            cell.MouseLeave += (_, _) => Exited?.Invoke(n);
            cell.MouseLeftButtonUp += (_, _) => Choose(n);
            mItems.Add(cell);
            mGrid.Children.Add(cell);
        }
        Content = new Border { BorderThickness = new Thickness(1), BorderBrush = FBrush.DlgBorder, Child = mGrid };
        PreviewKeyDown += OnKey;
        // mClosing keeps a second Close from starting while one is under way. With StaysOpen the
        // list stays open when it loses focus.
        Deactivated += (_, _) => { if (!mClosing && !StaysOpen) { mClosing = true; Close(); } };
    }

    /// <summary>The chosen item's index (the default until one is chosen)</summary>
    public int Selection { get; private set; }
    public bool WasEscapePressed { get; private set; }
    /// <summary>Keep the list open after a click; the click is reported by Clicked</summary>
    public bool StaysOpen { get; set; }
    public event Action<int> Clicked, Entered, Exited;

    /// <summary>Replaces the shown item n</summary>
    public void UpdateItem(int n, object item) => mItems[n].Child = Render(item);

    static UIElement Render(object item) => item is FTextBlock ftb ? UI.MakeTextBlock(ftb) : new TextBlock { Text = item.XL() }.SetFont();

    void Choose(int n)
    {
        Selection = n;
        Clicked?.Invoke(n);
        if (!StaysOpen) { mClosing = true; Close(); }
    }

    void OnKey(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {   WasEscapePressed = true;
            mClosing = true;
            Close();
        }
        else if (e.Key == Key.Enter)
        {   var typed = mTyped;
            // The typed number is cleared on every Enter, valid or not, so the next number starts
            // afresh.
            mTyped = "";
            // Typed numbers count from 1: "3" chooses index 2. A number past the last item, or 0,
            // is ignored.
            if (int.TryParse(typed, out var k) && k >= 1 && k <= mItems.Count) Choose(k - 1);
        }
        else if (e.Key is >= Key.D0 and <= Key.D9)
            mTyped += (char)('0' + (e.Key - Key.D0));
        else if (e.Key is >= Key.NumPad0 and <= Key.NumPad9)
            mTyped += (char)('0' + (e.Key - Key.NumPad0));
        else return;
        // Only Escape, Enter and digits are marked handled; every other key passes on.
        e.Handled = true;
    }

    readonly UniformGrid mGrid;
    readonly List<Border> mItems = [];
    string mTyped = "";
    bool mClosing;
}
