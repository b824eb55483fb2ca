/*
 * A search box that hands its typed text to the Filter callback and shows the results in a ListBox
 * inside a Popup placed above the control. Once the control is loaded, Load clears the text, fills
 * the list and wires the keyboard, mouse and owner-window handlers. Up and Down move a wrapping
 * index held in mIdx, Enter commits, and any other key closes the popup. SetValue is the one
 * commit point: it flags Error when nothing is selected, and otherwise stores the item and raises
 * ValueChanged when the item differs.
 */
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Flux.Controls;

public class FXPromptBox : UserControl
{
    /// <summary>
    /// Returns the items to list for a query; LoadList calls it with the text box contents on every
    /// text change and on every mouse press on the control.
    /// </summary>
    public delegate IEnumerable SearchCallBack(string query);

    public               SearchCallBack? Filter;
    private readonly     ListBox         mListBox;
    private readonly     Popup           mPopup;
    private readonly     TextBox         mTextBox;
    private              Window?         mOwner;
    private              int             mIdx;
    private              object          mValue;
    private readonly     Brush           mBackground;
    public FXPromptBox(object item)
    {
        mIdx    = -1;
        mValue = item;

        Resources.Add(typeof(ScrollBar),
                      GetScrollBarStyle());

        mBackground = Theme.ChooserBgrd.ToBrush();

        var txtBox = new TextBox
        {
            BorderThickness = Geo.Thk(0),
            Background        = null!,
            VerticalAlignment = VerticalAlignment.Center
        };
        Content = mTextBox = txtBox;

        mListBox = new ListBox
        {
            Background        = mBackground,
            Foreground        = Theme.ChooserText.ToBrush(),
            MaxHeight         = BA.MainWin.Height * 0.8,
            MinWidth          = 200,
            ItemContainerStyle = GetListBoxItemStyle(),
            BorderThickness   = Geo.Thk(0),
            BorderBrush       = mBackground,
            SelectionMode     = SelectionMode.Single
        };

        Border border = new ()
        {
            Child           = mListBox,
            BorderBrush     = mBackground,
            Background      = mBackground,
            Padding         = Geo.Thk(0, 6, 0, 6),
            BorderThickness = Geo.Thk(0)
        };

        mPopup = new Popup
                 {
                     StaysOpen       = false,
                     Placement       = PlacementMode.Top,
                     PlacementTarget = this,
                     Child           = border
                 };

        // Hovering over the list clears the keyboard selection, so only the template's mouse-over
        // border highlights an item.
        mListBox.MouseEnter += (_, _) => mListBox.SelectedItem = null;
        Loaded              += (_, _) => Load();
    }

    private Style GetListBoxItemStyle()
    {
        var style = new Style(typeof(ListBoxItem));

        var ct = new ControlTemplate();

        var border = new FrameworkElementFactory(typeof(Border)) {Name = "LIBorder"};
        // A transparent 1-pixel border is always present, so the triggers below only recolour it
        // and highlighting never changes the item's size.
        border.SetValue(BorderThicknessProperty, Geo.Thk(1));
        border.SetValue(BorderBrushProperty, Brushes.Transparent);
        border.SetValue(MarginProperty, Geo.Thk(6, 0, 6, 0));

        var dockPanel = new FrameworkElementFactory(typeof(DockPanel));
        dockPanel.SetValue(DockPanel.LastChildFillProperty, true);
        border.AppendChild(dockPanel);

        var ell = new FrameworkElementFactory(typeof(Ellipse)) {Name = "LIEllipse"};
        ell.SetValue(WidthProperty, 8.0);
        ell.SetValue(HeightProperty, 8.0);
        ell.SetValue(MarginProperty, Geo.Thk(4, 0, 3, 0));
        ell.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        // The dot is filled for the item equal to mValue. The converter parameter is read once,
        // while the constructor builds this style, so it is the item passed to the constructor.
        var binding = new Binding(".") {Converter = new TextMatchConverter(), ConverterParameter = mValue};
        ell.SetBinding(Shape.FillProperty, binding);
        dockPanel.AppendChild(ell);

        var txtBlock = new FrameworkElementFactory(typeof(TextBlock));
        txtBlock.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        txtBlock.SetBinding(TextBlock.TextProperty, new Binding("."));
        txtBlock.SetValue(MarginProperty, Geo.Thk(4, 1, 4, 1));
        dockPanel.AppendChild(txtBlock);

        var props = new[] {IsMouseOverProperty, ListBoxItem.IsSelectedProperty};
        props.ForEach(a =>
                      {
                          var trigger =
                              new Trigger {Property = a, Value = true};
                          trigger.Setters.Add(new Setter
                                              {
                                                  TargetName = "LIBorder", Property = Border.BorderBrushProperty,
                                                  Value      = Theme.ChooserSelection.ToBrush()
                                              });
                          ct.Triggers.Add(trigger);
                      });

        ct.VisualTree = border;

        style.Setters.Add(new Setter {Property = TemplateProperty, Value                 = ct});

        return style;
    }

    private static Style GetScrollBarStyle()
    {
        // Builds on the application's implicit ScrollBar style when one is found, otherwise it has
        // no base style, and it changes only the foreground.
        var baseStyle = Application.Current.TryFindResource(typeof (ScrollBar)) as Style;

        var style = new Style(typeof(ScrollBar), baseStyle);
        style.Setters.Add(new Setter(ForegroundProperty, Theme.ChooserScrollBar.ToBrush()));
        return style;
    }

    private void Load()
    {
        // SetFocus empties the text first, so the first LoadList queries Filter with an empty
        // string.
        SetFocus();
        LoadList();
        PreviewKeyDown += OnPreviewKeyDown;

        mTextBox.TextChanged      += OnTextChanged;
        mListBox.PreviewMouseDown += OnMouseDown;

        PreviewMouseDown += OnPreviewMouseDown;
        Unloaded         += OnUnload;

        // Owner must be assigned before loading for the popup to close when that window
        // deactivates; OnUnload removes this handler.
        if (mOwner != null) mOwner.Deactivated += OnParentWindowDeactivated;

        // Preselects the current value and syncs mIdx to it, so the arrow keys start from there;
        // the index is -1 if the value is not listed.
        mListBox.SelectedItem = Value;
        mIdx                  = mListBox.SelectedIndex;
        mListBox.ScrollIntoView(Value);
    }

    private void LoadList()
    {
        if (Filter == null) return;
        mListBox.ItemsSource = Filter(Text);
        int ct = mListBox.Items.Count;
        // An empty result leaves mIdx and the popup state as they were.
        if (ct == 0) return;

        // A single result is preselected. Otherwise the first item whose ToString matches the text
        // per EqualsIC is chosen, or -1 if none matches.
        if (ct == 1)
            mIdx = 0;
        else
            mIdx = mListBox.Items.OfType<object?>().ToList().FindIndex(a => a != null && a.ToString().EqualsIC(Text));

        mListBox.SelectedIndex = mIdx;

        mPopup.IsOpen  = true;
        // StaysOpen was false at construction. Turning it on stops outside clicks from closing the
        // popup, so closing is left to SetValue, non-navigation keys and owner deactivation.
        mPopup.StaysOpen = true;
    }

    private void SetFocus()
    {
        mTextBox.Text = "";
        FocusManager.SetFocusedElement(this, mTextBox);
    }

    private void SetValue()
    {
        var o = mListBox.SelectedItem;

        if (o == null)
        {
            // With nothing selected, the popup still closes and only the background signals the
            // problem.
            Error = true;
        }
        else
        {
            // when setting itemsource again (via load), this gets set making it set twice
            mTextBox.TextChanged -= OnTextChanged;

            // Re-picking the current item closes the popup without raising ValueChanged.
            if (!mValue.Equals(o))
            {
                mValue = o;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        mPopup.IsOpen = false;
    }

    public bool Error { set => Background = value ? FBrush.CtrlErrBgrd : FBrush.CtrlBgrd; }

    public Window Owner
    {
        get => mOwner!;
        // Assigning null falls back to the window that hosts this control.
        set => mOwner = value ?? Window.GetWindow(this)!;
    }

    public object Value => mValue;

    private string Text => mTextBox.Text;

    public event EventHandler? ValueChanged;

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // only one item so we auto close

        if (mListBox.Items.Count == 1)
        {
            mListBox.SelectedIndex = 0;
            SetValue();
        }
        else
        {
            // With several items, the commit waits for the next selection change, and
            // OnSelectionChanged detaches itself so that each press commits once.
            mListBox.SelectionChanged += OnSelectionChanged;
        }
    }

    private void OnParentWindowDeactivated(object? sender, EventArgs e)
    {
        mPopup.IsOpen = false;
    }

    private void OnPreviewKeyDown(object o, KeyEventArgs e)
    {
        var key = e.Key;
        // Navigation wraps: with three items, Up from 0 goes to 2 and Down from 2 goes to 0. On an
        // empty list max is -1, so Down from -1 gives 0 and Up gives -1.
        var max = mListBox.Items.Count - 1;
        switch (key)
        {
            case Key.Up:   mIdx   = mIdx > 0 ? mIdx - 1 : max; break;
            case Key.Down: mIdx = mIdx == max ? 0 : mIdx + 1; break;
            case Key.Enter:
                SetValue();
                return;
            default:
                mPopup.IsOpen = false;
                return;
        }

        mListBox.SelectedIndex = mIdx;

        // On an empty list the wrapped index falls outside 0..max, so this return keeps
        // ScrollIntoView from indexing a missing item.
        if (mIdx < 0 || mIdx > max) return;
        mListBox.ScrollIntoView(mListBox.Items[mIdx]!);
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A press anywhere on the control reloads the list from the current text, which reopens
        // the popup if Filter returns items.
        LoadList();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        mListBox.SelectionChanged -= OnSelectionChanged;
        SetValue();
    }

    private void OnTextChanged(object o, TextChangedEventArgs e)
    {
        LoadList();
    }

    private void OnUnload(object o, RoutedEventArgs e)
    {
        if (mOwner != null) mOwner.Deactivated -= OnParentWindowDeactivated;
    }

    public class TextMatchConverter : IValueConverter
    {
        public object Convert(object? value, Type? targettype, object? parameter, CultureInfo ci)
        {
            return value != null && value.Equals(parameter)
                       ? Theme.ChooserText.ToBrush()
                       : Brushes.Transparent;
        }

        public object ConvertBack(object? value, Type? targettype, object? parameter, CultureInfo ci)
        {
            throw new NotSupportedException();
        }
    }
}
