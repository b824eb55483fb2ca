/*
 * Builds a WPF settings panel from the GElement descriptors that a Glob supplies through GetUI,
 * and later pushes data into those controls again. Make collects, filters, sorts and augments the
 * descriptors, then hands each one to a matching Make* method that creates controls, wires their
 * events to write user changes back into the element, and records the element-to-control pairing
 * in mUIMap. Nesting is tracked with mPanel, the panel now being filled, and mPanelStack:
 * expanders and selection/navigation separators push the current panel and redirect mPanel into a
 * new frame, and GEndExpander or the end of Make pops back. Make must run first, because the
 * public tag-based methods (DataToScreen, Enable, SetRange, CheckTracking and the rest) only find
 * controls that Make put into mUIMap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Flux.Controls;
using Path = System.IO.Path;

namespace Flux;

internal class PanelMaker
{
    /// <summary>
    /// The Glob whose GetUI supplies the elements; it also becomes the Owner of any element that
    /// arrives without one, and its type decides the header caption.
    /// </summary>
    private readonly               Glob          mG;
    /// <summary>
    /// Working list for the current Make call. It is cleared, refilled, then replaced by a sorted
    /// copy with separators and a header inserted. MakeGSelection, MakeGNavigate and MakeGPickColor
    /// look at neighbours through the loop index, so they depend on this final order.
    /// </summary>
    private        List<GElement> mPieces = [ ];

    /// <summary>
    /// Only used by Adjust, which applies it to a label.
    /// </summary>
    private readonly   FontFamily                              mFont     = new(Theme.StdFont);
    /// <summary>
    /// Maps each element to the control that shows its value, which is not always the returned
    /// wrapper. For a labelled check box it is the CheckBox inside the grid, and for a spinbox it
    /// is the FSpinBox, not its grid. Tag lookups search it linearly.
    /// </summary>
    private readonly   Dictionary<GElement, FrameworkElement>  mUIMap    = new();
    /// <summary>
    /// Outer panels saved while mPanel points into a nested frame. Expanders and
    /// selection/navigation separators push onto it, GEndExpander pops one, and Make empties it at
    /// the end so the outermost panel is returned.
    /// </summary>
    private readonly   Stack<StackPanel>                       mPanelStack = new();
    /// <summary>
    /// Panel that currently receives children. Some Make* methods add their controls to it directly
    /// and return null, so Make adds nothing more for that element.
    /// </summary>
    private            StackPanel                              mPanel;

    /// <summary>
    /// Top margin in pixels between stacked buttons and pickers; end-expander buttons also use it
    /// as bottom margin.
    /// </summary>
    private const    int                  Gutter      = 5;

    // Icons used in Navigation placards
    private static readonly BitmapSource  sLeftArrow  = UI.GetUIIcon("leftarrow",  12);
    private static readonly BitmapSource  sDownArrow  = UI.GetUIIcon("downarrow",  12);
    private static readonly BitmapSource  sRightArrow = UI.GetUIIcon("rightarrow", 12);
    private static readonly BitmapSource  sUpArrow    = UI.GetUIIcon("uparrow",    12);
    private static readonly BitmapSource  sCirclePlus = UI.GetUIIcon("graycircleplus", 12);
    private static readonly BitmapSource  sHalfCircle = UI.GetUIIcon("half-circle", 12);

    private static readonly Brush        sNavPanelBgrd    = UI.MakeTexBrush("nav-panel");
    private static readonly Brush        sSelectPanelBgrd = UI.MakeTexBrush("select-panel");
    private static readonly Brush        sDevPanelBgrd    = UI.MakeTexBrush("dev-panel");
    private static readonly Brush        sExpPanelBgrd    = UI.MakeTexBrush("expand-panel");

    public PanelMaker(Glob input) => mG = input;

    /// <summary>
    /// With a specific tag, only the first matching element that is not Varying is refreshed and
    /// the loop stops. With EGTag.All every non-varying element is refreshed. A varying element is
    /// skipped so its control keeps showing the mixed state set at creation.
    /// </summary>
    public void DataToScreen(EGTag tag)
    {
        foreach (var (data, ctl) in mUIMap)
            if (tag == data.Tag || tag == EGTag.All)
            {
                if (data.Varying)
                    continue;

                DataToScreen(data, ctl);
                if (tag != EGTag.All)
                    break;
            }
    }

    /// <summary>
    /// Returns the control of the first element met in the map whose Tag matches, or null when none
    /// does.
    /// </summary>
    private FrameworkElement? Get(EGTag tag)
    {
        foreach (var (data, ctl) in mUIMap)
            if (data.Tag == tag)
                return ctl;

        return null;
    }

    public void SetFocus(EGTag tag)
    {
        Get(tag)?.Focus();
    }

    public void Enable(EGTag tag, bool value)
    {
        if (Get(tag) is { } fe)
            fe.IsEnabled = value;
    }

    /// <summary>
    /// Only spinboxes backed by a GTextBox take part. The displayed value is compared with the
    /// element's own value, and the background turns to the error brush when they differ by more
    /// than the tolerance.
    /// </summary>
    public void CheckTracking(EGTag tag)
    {
        foreach (var (data, ctl) in mUIMap)
        {
            if (data.Tag != tag)
                continue;

            if (data is GTextBox textBox && ctl is FSpinBox spinBox)
            {
                var mi       = typeof(EGTag).GetMember(tag.ToString())[0];
                var semantic = mi.GetCustomAttribute<SemanticsAttribute>();

                var v = spinBox.Value;
                var t = textBox.Value.Convert<double>();
                // The tolerance is 2.1 units of the last shown decimal. With Decimals 2 it is
                // 0.021, so 12.34 against 12.36 passes and 12.34 against 12.37 fails.
                var ε = 2.1*Math.Pow(10, -textBox.Decimals);

                // The Semantics attribute on the EGTag member marks angles. Both values go through
                // Geo.NormalizeAngle in radians and back to degrees, so they are compared in the
                // same normalized form.
                if (semantic is { Value: ESemantics.Angle })
                {
                    v = Geo.NormalizeAngle(v.D2R()).R2D();
                    t = Geo.NormalizeAngle(t.D2R()).R2D();
                }

                spinBox.Background = v.EQ(t, ε) ? FBrush.CtrlBgrd : FBrush.CtrlErrBgrd;
            }
        }
    }

    /// <summary>
    /// Has an effect only when the tag's control is an FSpinBox; other control types are left
    /// alone.
    /// </summary>
    public void LockUpdates(EGTag tag)
    {
        if (Get(tag) is FSpinBox spinBox)
            spinBox.NoUpdates = true;
    }

    /// <summary>
    /// Spinboxes take the range through SetMinMax and sliders through Minimum/Maximum; any other
    /// control type, or an unknown tag, is ignored.
    /// </summary>
    public void SetRange(EGTag tag, double min, double max)
    {
        if (Get(tag) is FSpinBox spinBox)
        {
            spinBox.SetMinMax(min, max);
        }
        else if (Get(tag) is Slider slider)
        {
            slider.Minimum = min;
            slider.Maximum = max;
        }
    }

    public void SetTooltip(EGTag tag, object? value)
    {
        if (Get(tag) is {} fe)
            fe.ToolTip = value;
    }

    /// <summary>
    /// Rebinds a combo box to the element's current Choices list. ItemsSource is cleared before
    /// Items.Clear because WPF refuses to modify Items while an ItemsSource is bound, and combo
    /// boxes built from GChoiceItem lists hold directly added items.
    /// </summary>
    public void ChoicesChanged(EGTag tag)
    {
        foreach (var (gc, ctl) in mUIMap)
        {
            if (gc.Tag != tag)
                continue;

            if (gc is GChoices gChoices && ctl is ComboBox comboBox)
            {
                // Set up drop-down 
                comboBox.ItemsSource = null;
                comboBox.Items.Clear();
                comboBox.ItemsSource = gChoices.Choices;
                // A negative value leaves nothing selected, and so does a varying element.
                if (!gChoices.Varying && (int)gChoices.Value >= 0 && gChoices.Choices != null)
                    comboBox.SelectedItem = gChoices.Choices[(int)gChoices.Value];
            }
        }
    }

    /// <summary>
    /// Returns null when no element is left after developer-only elements are removed. When
    /// suppressHeader is set, GHeader elements produce nothing, including the one ComputeCaption
    /// may add.
    /// </summary>
    public FrameworkElement? Make(bool suppressHeader = false)
    {
        mPieces.Clear();
        // The list is stored in TempSet and also passed to GetUI, which fills it.
        mG.GetUI(mG.TempSet = mPieces);

        // Setting the Cardinal here stabilizes the sorted list below.
        for (var i = mPieces.Count - 1; i >= 0; --i)
        {
            mPieces[i].Cardinal = i;
            if (mPieces[i].Developer && !BA.DeveloperMC)
                mPieces.RemoveAt(i);
        }

        // Rank is the primary order. Cardinal breaks ties, so elements of equal Rank keep the
        // order GetUI produced.
        mPieces = mPieces.OrderBy(a => a.Rank).ThenBy(a => a.Cardinal).ToList();
        if (mPieces.Count == 0)
            return null;

        // Insert separator placards between navigation & selection groups
        for (var i = mPieces.Count - 1; i >= 1; --i)
        {
            if (mPieces[i] is GSelection && mPieces[i - 1] is not GSelection)
            {
                mPieces.Insert(i, new GSeparator(EGTag.Selection));
            }
            if (mPieces[i] is GNavigate && mPieces[i - 1] is not GNavigate)
            {
                mPieces.Insert(i, new GSeparator(EGTag.Navigation));
            }
        }

        // Runs after separator insertion, so a new header goes before everything else at index 0.
        ComputeCaption(mPieces);

        // The 8-pixel margin is cancelled by the -8 margins of headers, separator labels and
        // selection/navigation frames, so those reach the panel edges.
        mPanel = new StackPanel { Margin = Geo.Thk(8), SnapsToDevicePixels = true, };

        // Set default text & font settings
        mPanel.SetValue(TextBlock.FontFamilyProperty       , new FontFamily(Theme.StdFont));
        mPanel.SetValue(TextBlock.FontStretchProperty      , FontStretches.Condensed);
        mPanel.SetValue(TextBlock.FontWeightProperty       , Theme.StdFontWeight.Convert<FontWeight>());
        mPanel.SetValue(TextBlock.FontSizeProperty         , Theme.StdFontSize);

        FrameworkElement? r;

        // Two-column rows go into divs and their children into lefts and rights; every other
        // non-null result goes into singles. These lists drive the shared column widths after the
        // loop.
        var divs      = new List<Grid>();
        var lefts     = new List<UIElement>();
        var rights    = new List<UIElement>();
        var singles   = new List<UIElement>();

        for (var i = 0; i < mPieces.Count; ++i)
        {
            var elem = mPieces[i];
            // MungFrameworkElement and the spinbox handlers call Owner with a null-forgiving
            // operator, so every element needs an owner before its control is built.
            elem.Owner ??= mG;

            // Build UI elements from GElements (Glob UI pieces)
            var iPrevDeveloper = false;
            if (i > 0 && mPieces[i - 1] is GButton ib)
                iPrevDeveloper = ib.Developer;

            switch (elem)
            {
            case GSlider gs:     r = MakeGSlider(gs);                       break;
            case GSeparator gse: r = MakeGSeparator(gse);                   break;
            case GExpander gexp: r = MakeGExpander(gexp);                   break;
            case GEndExpander ge: r = MakeGEndExpander(ge);                 break;
            case GSelection ge:  r = MakeGSelection(ge, i);                 break;
            case GLabel ge:      r = MakeGLabel(ge);                        break;
            case GChoices gv:    r = MakeGChoices(gv);                      break;
            case GTabs gv:       r = MakeGRadioButton(gv);                  break;
            case GInfo ge:       r = MakeGInfo(ge);                         break;
            case GPickFile gv:   r = MakeGPickFile(gv);                     break;
            case GPickColor gv:  r = MakeGPickColor(gv, i);                 break;
            case GPickFont gv:   r = MakeGPickFont(gv);                     break;
            case GPrompt gv:     r = MakePrompt(gv);                        break;
            case GHyperlink gv:  r = MakeGHyperlink(gv);                    break;
            // A RightHalf button is merged with the panel's last child into a two-column row with
            // a 4-pixel gap.
            case GButton gv:     r = MakeGButton(gv, null, iPrevDeveloper);
                                 if (gv.RightHalf)
                                     r = MakeHalfButtons(mPanel, r, 4);
                                 break;
            case GTextBox gv:    r = MakeGTextBox(gv);
                                 if (gv.RightHalf)
                                 {
                                     // The previous text box row was recorded in lefts and rights;
                                     // those entries are dropped because MakeTextBoxPair takes
                                     // that grid apart.
                                     lefts.  RemoveLast();
                                     rights. RemoveLast();
                                     r = MakeTextBoxPair(mPanel, r);
                                 }
                                 break;
            // Consecutive check boxes get a 1-pixel top margin instead of 6 so they stack tightly.
            case GCheckBox gv:   var iPrevCheckbox = i > 0 && mPieces[i - 1] is GCheckBox;
                                 r = MakeGCheckBox(gv, iPrevCheckbox);
                                 break;
            case GNavigate gv:   r = MakeGNavigate(gv, i);
                                 // A Next placard is merged with the panel's last child, normally
                                 // a Prev placard, into one row with a 1-pixel gap.
                                 if (gv.Dir == GNavigate.EDir.Next)
                                     r = MakeHalfButtons(mPanel, r, 1);
                                 break;
            case GHeader ge:     if (suppressHeader)
                                     r = null;
                                 else
                                 {
                                     r = MakeGHeader(ge);
                                     // The developer tooltip is added only when the header is the
                                     // first child of the panel. It lists the full type names of
                                     // the glob or of every glob in a ConcatGlob.
                                     if (mPanel.Children.Count == 0 && BA.DeveloperMC)
                                         r.ToolTip = mG is ConcatGlob cg
                                                         ? cg.Globs.Select(a => a.GetType().FullName!).ToCSV(",", "'")
                                                         : mG.GetType().FullName;
                                 }
                                 break;
            default:             throw new BadCaseException(elem.GetType().Name);
            }

            // Collect divs as I go
            if (r is not null)
            {
                // Label-plus-control rows are recognized by shape alone: exactly two columns, one
                // row and two children. Only these rows take part in the shared column widths.
                if (r is Grid { ColumnDefinitions.Count: 2, RowDefinitions.Count: 1, Children.Count: 2 } g)
                {
                    divs.Add(g);
                    lefts.Add(g.Children[0]);
                    rights.Add(g.Children[1]);
                }
                else
                    singles.Add(r);

                // A null result means the method already placed its controls into a panel itself,
                // or deliberately adds nothing.
                mPanel.Children.Add(r);
            }
        }

        // The bottom of the stack is always the root panel, so unwinding it returns the outermost
        // panel even when an expander or selection/navigation frame is still open.
        while (mPanelStack.Count > 0)
            mPanel = mPanelStack.Pop();

        // Set up common column widths
        if (divs.Count > 0)
        {
            // lw and rw become the widest left and right cells. sw becomes the widest single
            // element, but widths of 1000 or more are ignored.
            double lw = 0, rw = 0, sw = 0;
            for (var i = 0; i < lefts.Count; ++i)
            {
                lw = Math.Max(lw, lefts [i].Measure().Width);
                rw = Math.Max(rw, rights[i].Measure().Width);
            }

            foreach (var s in singles) 
            {
                var sww = s.Measure().Width;
                if (sww < 1000)
                    sw = Math.Max(sw, sww);
            }

            // When the widest single element is wider than both columns together, both columns
            // grow in proportion. For example lw 60, rw 90 and sw 200 give a scale of 1.33, so the
            // columns become 80 and 120. If both column widths are zero, the scale is NaN or
            // infinite and lw ends up NaN, which the check below skips.
            var scale = sw / (lw + rw);
            if (scale > 1)
            {
                lw *= scale;
                rw *= scale;
            }

            // Every two-column row gets the same fixed pixel widths and is centered, so labels and
            // controls line up across rows.
            foreach (Grid g in divs)
            {
                if (!lw.IsNaN())
                {
                    g.HorizontalAlignment = HorizontalAlignment.Center;
                    g.ColumnDefinitions[0] = new () { Width = new (lw, GridUnitType.Pixel) };
                    g.ColumnDefinitions[1] = new () { Width = new (rw, GridUnitType.Pixel) };
                }
            }
        }

        return mPanel;
    }

    [SuppressMessage("Minor Code Smell", "S1006:Method overrides should not change parameter defaults")]
    private Button MakeGButton(GElement ge, string? text = null, bool iPrevDeveloper = false)
    {
        var tb = new TextBlock
        {
            Text          = text ?? ge.Name,
            TextAlignment = TextAlignment.Center,
            Effect        = null,     // No effect on text, so it's legible
            Margin        = Geo.Thk(6, 1, 6, 1), 
            SnapsToDevicePixels = true,
        };

        var bd = new Border
        {
            Background = FBrush.CtrlBgrd,
            Child      = tb,
            CornerRadius = new CornerRadius(3),
        };

        var but = new Button
        {
            Content = DropShadow(bd),
            Margin  = Geo.Thk(0, Gutter, 0, 0), // Vertical spacing between UI elements
            SnapsToDevicePixels = true,
            Tag     = ge 
        };

        if (ge is GButton gbut)
        {
            but.Click += (_, _) => gbut.Action();

            // Delete buttons listen for keys only while they are loaded. The static handlers reach
            // the GButton through the Tag set above.
            if (ge.Tag == EGTag.Delete)
            {
                but.Loaded += OnButtonLoaded;
                but.Unloaded += OnButtonUnloaded;
            }

            // Developer buttons are light green and square-cornered, with wider text padding.
            if (gbut.Developer)
            {
                bd.Background    = Brushes.LightGreen;
                tb.Margin        = Geo.Thk(Gutter + 1, 0, Gutter + 1, 0);
                bd.CornerRadius  = new CornerRadius(0);
                if (iPrevDeveloper)
                    but.Margin = Geo.Thk(0, 0, 0, 0);
            }

            if (ge.Disabled)
                but.IsEnabled = false;
        }

        mUIMap[ge] = but;

        // MungButton adds the shared tooltip and mouse hooks. MungFrameworkElement never touches
        // IsEnabled for a GButton, so the Disabled check above is the only place it is set.
        return MungButton(but, ge);
    }

    private static void OnButtonLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: GButton button }) return;
        KeyNotify.Listen(KeyNotify.EClient.Main, button.KeyWatch);
    }

    private static void OnButtonUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: GButton button }) return;
        KeyNotify.StopListening(button.KeyWatch);
    }

    /// <summary>
    /// Returns the control to add to the panel, or null when the toggle joined a toolbar that is
    /// already in the panel. Only the plain check-box path goes through MungFrameworkElement, so
    /// toolbar toggles get no element tooltip or mouse hooks.
    /// </summary>
    private FrameworkElement? MakeGCheckBox(GCheckBox gc, bool iPrevCheckbox)
    {
        FrameworkElement? fe = null;
        ToggleButton      toggle;

        if (new[]
            {
                EGTag.Bold, EGTag.Italic, EGTag.HeaderBold, EGTag.HeaderItalic
            }.Contains(gc.Tag))
        {
            // Put bold and italic together in a toolbar as toggle buttons
            var toolbar = MakeOrGetToolbar();

            // MakeOrGetToolbar hands back an existing toolbar only when it is the panel's last
            // child. An empty toolbar is new, so it is returned for Make to add.
            if (toolbar.Items.Count == 0)
                fe = toolbar;

            // HeaderBold becomes "headerbold" and then "bold", so header and body styles share the
            // same icon names.
            var s = gc.Tag.ToString().ToLower();
            if (s.StartsWith("header"))
                s = s[6..];

            toggle = new ToggleButton
            {
                Content = UI.Icon(s),
                IsChecked = (bool)gc.Value,
                IsThreeState = true
            };

            toolbar.Items.Add(toggle);
        }
        else
        {
            // With the label in front, the label and the CheckBox share a grid row that Make can
            // align with other two-column rows. mUIMap still receives the CheckBox itself.
            if (gc.LabelInFront)
            {
                var holder = new Grid { Margin = Geo.Thk(0, iPrevCheckbox ? 1 : 6, 0, 0) }.AddCells(2);
                holder.Add(MakeLabel(gc.Name, true), 0, 0);
                var checkBox = new CheckBox
                {
                    VerticalAlignment   = VerticalAlignment.Center,
                };
                holder.Add(checkBox, 0, 1);
                fe      = holder;
                toggle  = checkBox;
            }
            else
            {
                fe = toggle = new CheckBox
                {
                    Content = gc.Name,
                    Margin  = Geo.Thk(0, iPrevCheckbox ? 1 : 6, 0, 0),
                };
            }

            if (gc.Developer)
                toggle.Background = Brushes.LightGreen;

            MungFrameworkElement(fe, gc);
        }

        // The checked state is set before the handlers below are attached, so the initial state
        // does not write back into the element. A varying element shows the indeterminate state,
        // and a non-bool value shows unchecked.
        if (gc.Varying)
        {
            toggle.IsThreeState = true;
            toggle.IsChecked = null;
        }
        else
        {
            bool b;
            toggle.IsChecked = gc.Value is bool b0 ? (b = b0) : false;
        }

        // After the first user click the control leaves three-state mode, so it cannot return to
        // the indeterminate state.
        toggle.Checked += (_, _) => { gc.Value = true; toggle.IsThreeState = false;};
        toggle.Unchecked += (_, _) => { gc.Value = false;toggle.IsThreeState = false; };

        mUIMap[gc] = toggle;
        return fe;
    }

    /// <summary>
    /// Only an IList&lt;GChoiceItem&gt; is supported; any other Choices type throws
    /// BadCaseException with that type's name. Tab changes are written back through Index, not
    /// Value.
    /// </summary>
    private FrameworkElement MakeGRadioButton(GTabs gr)
    {
        if (gr.Choices is IList<GChoiceItem> tabs)
        {
            var j = new FTabs(tabs, gr.Index);
            j.IndexChanged += (_, _) => gr.Index = j.Index;
            MungFrameworkElement(j, gr);

            mUIMap[gr] = j;

            var sp = new StackPanel { Orientation = Orientation.Vertical };
            if (!gr.NoLabel)
            {
                var label = MakeLabel(gr.Name);
                sp.Add(label);
            }
            else
                j.Margin = new(0, 8, 0, 0);

            sp.Add(j);
            return sp;
        }
        throw new BadCaseException(gr.Choices?.GetType().Name);
    }

    private FrameworkElement? MakeGChoices(GChoices gc)
    {
        // Horizontal alignment becomes three radio buttons in the shared toolbar, with a separator
        // when the toolbar already holds items. Each button's Tag is its index 0 to 2, and
        // checking it writes that index into Value.
        if (gc.Tag == EGTag.HAlignment)
        {
            // Put the alignment choices in a toolbar as radio buttons
            FrameworkElement? fe = null;
            var toolbar = MakeOrGetToolbar();

            if (toolbar.Items.Count == 0)
                fe = toolbar;
            else
                toolbar.Items.Add(new Separator());

            var icons = new[] { "leftalign", "centeralign", "rightalign" };
            for (var i = 0; i < 3; ++i)
            {
                var rb = new RadioButton
                {
                    Tag       = i,
                    Content   = UI.Icon(icons[i]),
                    IsChecked = (int)gc.Value == i
                };
                rb.Checked += (s, _) => gc.Value = (int)((RadioButton)s!).Tag;
                toolbar.Items.Add(rb);
            }

            return fe;
        }

        // Three shapes of Choices are handled: a generic list of GChoiceItem, a generic list of
        // Tuple<string,int>, and any other list whose Value is either an index or an enum.
        var cb   = MakeComboBox();
        var type = gc.Choices.GetType();

        // Only the first generic argument is checked, so a List<GChoiceItem> matches but a
        // non-generic list falls through to the last branch.
        if (type.IsGenericType && type.GetGenericArguments()[0] == typeof(GChoiceItem))
        {
            var items = (IList<GChoiceItem>)gc.Choices;
            foreach (var item in items)
            {
                var cbi = new ComboBoxItem
                {
                    Content   = item.Text,
                    IsEnabled = item.Enabled,
                    Tag       = item.Value
                };

                // A function tooltip is evaluated only when the tooltip opens, through
                // OnGChoiceTooltip. A string is rendered as tooltip text, and anything else is
                // used as it is.
                if (item.Tooltip is Func<object?, object?> func)
                {
                    cbi.ToolTip = func;
                    cbi.ToolTipOpening += OnGChoiceTooltip;
                }
                else if (item.Tooltip is string text)
                    cbi.ToolTip = text.Render(double.NaN, Theme.EFont.Tooltip);
                else
                    cbi.ToolTip = item.Tooltip;

                if (Equals(item.Value, gc.Value))
                    cbi.IsSelected = true;

                ToolTipService.SetShowOnDisabled(cbi, true);
                // WPF measures tooltip duration in milliseconds, so tooltips stay open for one
                // minute.
                ToolTipService.SetShowDuration(cbi, 60000);
                cb.Items.Add(cbi);
            }

            // Writes the selected item's Tag, which is the GChoiceItem value, back into the
            // element; a cleared selection writes nothing.
            cb.SelectionChanged += (s, _) =>
            {
                var selected = (ComboBoxItem?)((ComboBox)s!).SelectedItem;
                if (selected is not null)
                    gc.Value = selected.Tag;
            };
        }
        else if (type.IsGenericType && type.GetGenericArguments()[0] == typeof(Tuple<string, int>))
        {
            // The drop-down shows Item1, and the index-to-Item2 map is stored in the combo's Tag
            // so DataToScreen can reverse it. For example [("Low",10),("High",20)] with Value 20
            // selects index 1, and picking "Low" writes 10.
            var pairs = (IList<Tuple<string, int>>)gc.Choices;
            cb.ItemsSource = pairs.Select(a => a.Item1).ToList();

            // Map from drop-down index to value
            var map = new Dictionary<int, int>();
            for (var i = 0; i < pairs.Count; ++i)
            {
                map[i] = pairs[i].Item2;
                if (!gc.Varying && pairs[i].Item2 == (int)gc.Value)
                    cb.SelectedIndex = i;
            }

            cb.Tag = map;
            cb.SelectionChanged += (s, _) =>
            {
                var box = (ComboBox)s!;
                var m   = (Dictionary<int, int>)box.Tag;
                if (m.TryGetValue(box.SelectedIndex, out var v))
                    gc.Value = v;
            };
        }
        else
        {
            cb.ItemsSource = gc.Choices;
            // The value is used as an index only when it lies within the list; otherwise nothing
            // is selected.
            if (!gc.Varying && gc.Choices != null && ((int)gc.Value).Between(0, gc.Choices.Count - 1))
                cb.SelectedItem = gc.Choices[(int)gc.Value];

            // If the current Value is an enum, the selected item itself is stored; otherwise its
            // index in Choices is stored.
            cb.SelectionChanged += (_, _) =>
            {
                if (gc.Value.GetType().IsEnum)
                    gc.Value = cb.SelectedItem;
                else
                    gc.Value = gc.Choices.IndexOf(cb.SelectedItem);
            };
        }

        // Overrides the gray background set by MakeComboBox.
        cb.Background = FBrush.CtrlBgrd;
        cb.IsEditable = gc.Searchable;
        if (gc.BoldValue)
            cb.FontWeight = FontWeights.Bold;
        MungFrameworkElement(cb, gc);
        mUIMap[gc] = cb;

        // A wide combo puts its label above and is returned as a StackPanel, so it is not aligned
        // as a two-column row.
        if (gc.WideCombo)
        {
            var sp    = new StackPanel { Orientation = Orientation.Vertical };
            var label = MakeLabel(gc.Name, false);
            if (gc.BoldLabel)
                label.FontWeight = FontWeights.Bold;

            return sp.Add(label).Add(cb);
        }

        // With a label, the label and combo sit in separate columns of one row, the shape Make
        // aligns across rows. With NoLabel the combo is the only child.
        var grid = new Grid { Margin = Geo.Thk(0, 6, 0, 0) }.AddCells(1);
        if (!gc.NoLabel)
            grid.AddColumn(double.NaN, GridUnitType.Pixel).Add(MakeLabel(gc.Name, true), 0, 0);

        grid.Add(cb, 0, gc.NoLabel ? 0 : 1);
        return grid;
    }

    /// <summary>
    /// Closes the frame opened by the matching MakeGExpander. Any buttons go into the inner panel,
    /// then mPanel returns to the outer panel. Pop requires an earlier push; on an empty stack
    /// Stack.Pop throws InvalidOperationException.
    /// </summary>
    private FrameworkElement? MakeGEndExpander(GEndExpander ge)
    {
        // Hide the expanded frame, showing its button again unless transient
        void Collapse(FrameworkElement fe)
        {
            // fe is the frame Border holding the inner panel, and its Tag is the reveal button
            // that MakeGExpander stored there.
            fe.Hide();
            ge.Start.IsExpanded = false;
            var button = (Button)fe.Tag;
            if (!ge.Transient)
                button.Show();
        }

        // Done and OK give one button that runs the element's action and then collapses the frame;
        // Cancel only collapses it.
        if (ge.Tag is EGTag.Done or EGTag.OK)
        {
            var but = MakeGButton(ge, ge.Tag.XL()).SetMargin(0, Gutter, 0, Gutter);
            var fe  = (FrameworkElement)LogicalTreeHelper.GetParent(mPanel);
            but.Click += (_, _) =>
            {
                ge.Action();
                Collapse(fe);
            };
            mPanel.Add(but);
        }
        else if (ge.Tag == EGTag.Cancel)
        {
            var but = MakeGButton(ge, EGTag.Cancel.XL()).SetMargin(0, Gutter, 0, Gutter);
            var fe  = (FrameworkElement)LogicalTreeHelper.GetParent(mPanel);
            but.Click += (_, _) => Collapse(fe);
            mPanel.Add(but);
        }
        else if (ge.HasAction)
        {
            // With an action, OK and Cancel sit side by side in a two-column grid. Both buttons
            // are built for the same element, so mUIMap ends up holding the Cancel button.
            var ok     = MakeGButton(ge, EGTag.OK.XL()).SetMargin(0, 0, 1, 0);
            var cancel = MakeGButton(ge, EGTag.Cancel.XL()).SetMargin(1, 0, 0, 0);
            var fe     = (FrameworkElement)LogicalTreeHelper.GetParent(mPanel);

            cancel.Click += (_, _) => Collapse(fe);
            ok.Click     += (_, _) =>
            {
                ge.Action();
                Collapse(fe);
            };

            var uig = new UniformGrid { Columns = 2, Rows = 1, Margin = Geo.Thk(0, Gutter, 0, Gutter) };
            uig.Children.Add(ok);
            uig.Children.Add(cancel);
            mPanel.Add(uig);
        }

        // Returns null because the buttons were added directly to the inner panel.
        mPanel = mPanelStack.Pop();
        return null;
    }

    private FrameworkElement? MakeGExpander(GExpander ge)
    {
        // The button is added to the current panel, the current panel is pushed, and a collapsed
        // frame follows it. mPanel then points into the frame, so the following elements land
        // there until GEndExpander pops.
        if (ge.ButtonLook)
        {
            // A button that, when clicked, reveals a frame holding the subsequent items
            var but = MakeGButton(ge);
            mPanel.Add(but);
            mPanelStack.Push(mPanel);

            var inner = new StackPanel { Margin = Geo.Thk(6, 2, 6, 2) };
            // The negative side margins cancel the panel margin so the frame spans the full width.
            // The button is kept in Tag so the Collapse code in MakeGEndExpander can show it
            // again.
            var frame = new Border
            {
                Background = sDevPanelBgrd,
                Margin     = Geo.Thk(-mPanel.Margin.Left, 6, -mPanel.Margin.Right, 0),
                Child      = inner,
                Visibility = Visibility.Collapsed,
                Tag        = but
            };

            mPanel.Add(frame);
            mPanel = inner;

            but.Click += (_, _) =>
            {
                but.Hide();
                frame.Show();
                ge.IsExpanded = true;
            };

            // A transient expander is opened right away by raising Click, and Collapse never shows
            // its button again.
            if (ge.Transient)
                but.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

            return null;
        }

        // The expander key is the element's Key, or the tag name when Key is null. Later elements
        // go into the expander's panel until GEndExpander pops.
        var expander = new FExpander(ge.Name, ge.Key ?? ge.Tag.ToString()) { Focusable = false };
        mPanel.Add(expander);
        mPanelStack.Push(mPanel);
        mPanel = expander.Panel;
        return null;
    }
    
    /// <summary>
    /// Builds a navigation placard: a strip holding an arrow icon and the name, with Polygon wedges
    /// docked at its sides. Prev and Down put the icon before the text, and Up and Next put it
    /// after.
    /// </summary>
    private FrameworkElement? MakeGNavigate(GNavigate gv, int idx)
    {
        // The StackPanel 'cr' contains arrows and the text label. It is contained inside the StackPanel 'sv'
        // Compute height
        var cr = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center }; 

        if (gv.Dir is GNavigate.EDir.Prev or GNavigate.EDir.Down)
            cr.Children.Add((gv.Dir == GNavigate.EDir.Prev ? sLeftArrow : sDownArrow).ToImage().SetMargin(right:4));

        cr.Add(new TextBlock { Text = gv.Name, Effect = null});

        if (gv.Dir is GNavigate.EDir.Up or GNavigate.EDir.Next)
            cr.Children.Add((gv.Dir == GNavigate.EDir.Next ? sRightArrow : sUpArrow).ToImage().SetMargin(left:4));

        cr.Measure(new (9999,9999));
        // The strip height is the measured content height plus 2, rounded; for example 15.3 gives
        // 17. The wedge coordinates are scaled from this height.
        var height = Math.Round(cr.DesiredSize.Height + 2);

        var sv = new StackPanel { Background = FBrush.CtrlBgrd, Height = height };
        sv.Children.Add(cr.SetMargin(5,0,5,0));

        var dp = new DockPanel();
        // c is the side inset applied to Up and Down wedges when placards stack. A height of 17
        // gives 4.75.
        var c  = height / 4 + 0.5;

        switch (gv.Dir)
        {
        case GNavigate.EDir.Up:
            
            var left1  = new Polygon { Points = Geo.P2(height / 2, 0, 0, height, height / 2, height).ToPoints(), Fill = FBrush.CtrlBgrd };
            var right1 = new Polygon { Points = Geo.P2(0,        0, height / 2, height, 0, height).ToPoints(), Fill = FBrush.CtrlBgrd };
            dp.Add(left1, Dock.Left).Add(right1, Dock.Right);

            // An Up placard followed by another navigation placard, or a Down placard preceded by
            // one, has its wedges inset by c.
            if (idx < mPieces.Count - 1 && mPieces[idx + 1] is GNavigate)
            {
                left1.SetMargin(left:c);
                right1.SetMargin(right:c);
            }

            // The half-pixel negative margins make the strip overlap its wedges slightly.
            sv.SetMargin(-0.5,0,-0.5,0);
            break;
        
        case GNavigate.EDir.Prev:
            var left2  = new Polygon { Points = Geo.P2(height / 4, 0, 0, height / 2, height / 4, height).ToPoints(), Fill = FBrush.CtrlBgrd };
            dp.Add(left2, Dock.Left);

            sv.SetMargin(-0.5, 0, 0, 0);
            break;

        case GNavigate.EDir.Next:
            var right3  = new Polygon { Points = Geo.P2(0, 0, height / 4, height / 2, 0, height).ToPoints(), Fill = FBrush.CtrlBgrd };
            dp.Add(right3, Dock.Right);

            sv.SetMargin(0, 0, -0.5, 0);
            break;

        case GNavigate.EDir.Down:
            var left4   = new Polygon { Points = Geo.P2(0, 0,  height / 2, 0, height / 2, height).ToPoints(), Fill = FBrush.CtrlBgrd };
            var right4  = new Polygon { Points = Geo.P2(0, height, 0, 0, height / 2, 0).ToPoints(),          Fill = FBrush.CtrlBgrd };
            dp.Add(left4, Dock.Left).Add(right4, Dock.Right);
            if (idx > 0 && mPieces[idx - 1] is GNavigate)
            {
                left4.SetMargin(left:c);
                right4.SetMargin(right:c);
            }
            sv.SetMargin(-0.5, 0, -0.5, 0);
            break;
        }

        dp.Children.Add(sv);
        // The top margin is 1 when the placard above is also a navigation placard, and 5
        // otherwise. A Next placard shares a row with the element before it, so the placard above
        // it is two elements back.
        var t = 5D;
        var x = 1;
        if (gv.Dir == GNavigate.EDir.Next)
            x = 2;
        if (idx >= x &&  mPieces[idx - x] is GNavigate)
            t = 1;

        dp.SetMargin(top: t).MouseDown += (_, _) => gv.Action();

        dp.MinWidth = 50;
        dp.SnapsToDevicePixels = true;
        // Key listening is active only while the placard is loaded; the static handlers find the
        // GNavigate through Tag.
        dp.Unloaded += OnNavigateUnloaded;
        dp.Tag      = gv;
        dp.Loaded   += OnNavigateLoaded;
        return MungFrameworkElement(dp, gv);
    }

    /// <summary>
    /// Replaces the function with its result for the item's value, so the function runs only on the
    /// first opening of each item's tooltip.
    /// </summary>
    private static void OnGChoiceTooltip(object sender, ToolTipEventArgs e)
    {
        var cbi = (ComboBoxItem)sender;
        if (cbi.ToolTip is Func<object?, object?> func) 
            cbi.ToolTip = func(cbi.Tag);
    }

    private static void OnNavigateLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: GNavigate gn }) return;
        KeyNotify.Listen(KeyNotify.EClient.Main, gn.KeyWatch);
    }

    private static void OnNavigateUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: GNavigate gn }) return;
        KeyNotify.StopListening(gn.KeyWatch);
    }

    /// <summary>
    /// The element's tooltip is applied only when the control has none yet; spinbox grids already
    /// carry their own. An int tooltip is left as a number and rendered through OnRenderTooltip
    /// when it first opens.
    /// </summary>
    private static FrameworkElement MungFrameworkElement(FrameworkElement elem, GElement ge)
    {
        if (ge.ToolTip is {} && elem.ToolTip is null)
        {
            if (elem.ToolTip is string s0 && ge.ToolTip is int xl)
            {
                var x = new StackPanel { Orientation = Orientation.Vertical };
                x.Add(MiscExtensions.XL(xl).Render(double.NaN, Theme.EFont.Tooltip));
                x.Add(new TextBlock { Text = s0 });

                elem.ToolTip = x;
            }
            else
            {
                elem.ToolTip = ge.ToolTip;
                elem.ToolTipOpening += OnRenderTooltip;
            }
        }

        if (elem.ToolTip is not null)
        {
            ToolTipService.SetShowOnDisabled(elem, true);
            ToolTipService.SetShowDuration(elem, 60000);
        }

        // Hover and focus notifications are queued through BA.Post instead of being called inline.
        // They depend on Owner being set, which Make does before building.
        elem.MouseEnter += (_, _) => BA.Post(() => ge.Owner!.OnMouseOverGElem(ge));
        elem.MouseLeave += (_, _) => BA.Post(() => ge.Owner!.OnMouseOverGElem(GElement.Nil)); 
        elem.GotFocus   += (_, _) => BA.Post(() => ge.Owner!.OnFocused(ge));

        // Spinbox text boxes (Step not NaN) and buttons are skipped here, because MakeSpinbox and
        // MakeGButton set IsEnabled on the inner control themselves.
        var useDisabled = ge is not GTextBox { } gt || gt.Step.IsNaN();
        if (ge is GButton)
            useDisabled = false;

        if (useDisabled)
            elem.IsEnabled = !ge.Disabled;

        return elem;
    }

    /// <summary>
    /// Turns an int tooltip into rendered XL text the first time it opens; any other tooltip is
    /// left alone.
    /// </summary>
    private static void OnRenderTooltip(object sender, ToolTipEventArgs e)
    {
        if (sender is not FrameworkElement { ToolTip: int xl } f0)
            return;

        f0.ToolTip = MiscExtensions.XL(xl).Render(double.NaN, Theme.EFont.Tooltip);
        ToolTipService.SetShowDuration(f0, 60000);
    }

    /// <summary>
    /// The swatch background is the chosen color, or the navigation texture for a nil color. The
    /// caption is light on dark colors and dark otherwise. Color pickers are not entered into
    /// mUIMap.
    /// </summary>
    private FrameworkElement MakeGPickColor(GPickColor gp, int idx)
    {
        var clr = (Color32)gp.Value;
        var tb = new TextBlock
        {
            Text          = gp.Name,
            TextAlignment = TextAlignment.Center,
            Effect        = null,     // No effect on text, so it's legible
            Margin        = Geo.Thk(1),
            Foreground    = clr is { IsDark: true, IsNil: false } ? BA.Clr(232, 232, 238).ToBrush() 
                            : BA.Clr(32, 32, 40).ToBrush()
        };
        
        var bd = new Border
        {
            Background = clr.IsNil ? sNavPanelBgrd : clr.ToBrush(),
            Child      = tb
        };

        var but = MungButton(new Button
        {
            Content = DropShadow(bd),
        }, gp).SetMargin(0, Gutter, 0, 0);
        // The click is marked handled so it does not bubble further. Value and visuals change only
        // when the dialog returns a different color.
        but.Click += (_, e) => {
            e.Handled = true;
            var oldValue = (Color32)gp.Value;
            var c = UI.ChooseColor(BA.MainWin, oldValue);
            if (c != oldValue)
            {
                gp.Value = c;

                var bdr = (Border)but.Content;
                var tb  = (TextBlock)bdr.Child;
                bdr.Background = c.IsNil ? sNavPanelBgrd : c.ToBrush();
                if (c is { IsDark: true, IsNil: false } )
                    tb.Foreground = BA.Clr(232, 232, 238).ToBrush();
                else
                    tb.Foreground = BA.Clr(32, 32, 40).ToBrush();
            }
        };
        but.Measure(new (9999,9999));
        // One third of the button height is used as the corner radius.
        var h = but.DesiredSize.Height / 3;

        // A picker after another picker is paired with it only when the panel's last child is
        // still a lone Button, and only the outer corners are rounded. For example with three
        // pickers in a row, the second pairs with the first, and the third finds a grid instead of
        // a Button, so it stands alone and fully rounded.
        if (idx > 0 && mPieces[idx - 1] is GPickColor)
        {
            var jj = mPanel.Children.Count - 1;
            if (mPanel.Children[jj] is Button b4)
            {
                // Group adjacent GPickColors onto the same line
                mPanel.Children.RemoveAt(jj);
                var uig = new UniformGrid { Rows = 1, Columns = 2 };

                ((Border)b4.Content).CornerRadius = new CornerRadius(h, 0, 0, h);
                bd.CornerRadius = new CornerRadius(0, h, h, 0);

                uig.Children.Add(b4);
                uig.Children.Add(but);
                // Pairs with a picker two elements back get a 2-pixel top margin, so stacked pairs
                // sit close together.
                if (idx > 2 && mPieces[idx - 2] is GPickColor)
                    b4.Margin = but.Margin = Geo.Thk(0, 2, 0, 0);
                return uig;
            }
        }

        bd.CornerRadius = new CornerRadius(h);
        return but;
    }

    /// <summary>
    /// The button shows only the file name, or "&lt;Pick...&gt;" when no value is set, with the
    /// label above. The dialog offers the element's single filter, and accepting stores the full
    /// path in Value.
    /// </summary>
    private static FrameworkElement MakeGPickFile(GPickFile gp)
    {
        var fileName = "<Pick...>";
        if (gp.Value != null)
            fileName = Path.GetFileName((string)gp.Value);

        var tb = new TextBlock {
            Text          = fileName, 
            TextAlignment = TextAlignment.Center, 
            Effect        = null,     // No effect on text, so it's legible
        };

        var bd = new Border(){ Background = FBrush.CtrlBgrd, Child = tb, ToolTip = gp.ToolTip, CornerRadius = new(3) };

        var but = new Button
        {
            Content       = DropShadow(bd),
            Padding       = Geo.Thk(1),
            Margin        = Geo.Thk(0),
        };

        var panel = new StackPanel { Orientation = Orientation.Vertical };
        var label = MakeLabel(gp.Name);
        panel.Add(label.SetMargin(left: 2)).Add(MungButton(but, gp));

        but.Click += (_, _) =>
        {
            var d = new FileDialog(FileDialog.Mode.OpenFile) { Filters = new[] { gp.Filter } };
            if (d.Run(BA.MainWin))
            {
                gp.Value    = d.FileName;
                but.Content = Path.GetFileName(d.FileName);
            }
        };

        return panel;
    }

    [SuppressMessage("Minor Code Smell", "S1854:Unused assignments should be removed")]
    private FrameworkElement MakeGSelection(GSelection gs, int idx)
    {
        var prevIsSelection = idx > 0 && mPieces[idx - 1] is GSelection;
        var nextIsSelection = idx < mPieces.Count - 1 && mPieces[idx + 1] is GSelection;
        var topRadius    = prevIsSelection ? 0 : 8;
        var bottomRadius = nextIsSelection ? 0 : 8;

        var tb = new TextBlock
        {
            Text          = gs.Name,
            TextAlignment = TextAlignment.Center,
            Effect        = null,     // No effect on text, so it's legible
            Margin = Geo.Thk(0, 0, 6, 0),
        };

        var sp0 = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left };
        
        // ToggleSelection rows show the half-circle icon; every other selection shows the
        // circle-plus icon.
        sp0.Add(gs.Tag == EGTag.ToggleSelection ? sHalfCircle.ToImage().SetMargin(4, 0, 4, 0) 
                      :                           sCirclePlus.ToImage().SetMargin(4, 0, 4, 0)).Add(tb);

        var sp  = new StackPanel();
        sp.Children.Add(sp0);
        
        var bd = new Border { Background = FBrush.CtrlBgrd, Child = sp, ToolTip = gs.ToolTip,
                              CornerRadius = new CornerRadius(topRadius, topRadius, bottomRadius, bottomRadius) };

        _ = bd.SetMargin(1, prevIsSelection ? 1 : 5, 1, 0);
        bd.MouseDown += (_, _) => gs.Action();
        return MungFrameworkElement(DropShadow(bd), gs);
    }
    
    /// <summary>
    /// The -8 margins cancel the root panel's 8-pixel margin on three sides, so the title bar
    /// touches the panel edges. The cross is docked first, so it ends up to the right of the pin.
    /// </summary>
    private static FrameworkElement MakeGHeader(GHeader ge)
    {
        var dp = new DockPanel { Background = Theme.TabBgrd.ToBrush(), Margin = Geo.Thk(-8, -8, -8, 2) };

        var pinIcon = UI.GetUIIcon(GlobHost.IsPinned ? "white-pin-in" : "white-pin-out", 12).ToImage().SetMargin(0, 4, 3, 0).
                           Set(VerticalAlignment.Top);
        pinIcon.MouseDown += PushPinToggle;

        var xmarkIcon = UI.GetUIIcon("white-cross", 12).ToImage().SetMargin(0, 4, 3, 0).
                             Set(VerticalAlignment.Top);
        // Closing moves focus to the main window and calls Glob.Select with null.
        xmarkIcon.MouseDown += (_, _) =>
                               {
                                   BA.MainWin.Focus();
                                   Glob.Select(null);
                               };

        var tbl = new TextBlock { Text = ge.Name };
        var lab = new Label { Content = tbl, Padding = Geo.Thk(6, 1, 6, 1), Foreground = Brushes.White };
        
        dp.Add(xmarkIcon, Dock.Right).Add(pinIcon, Dock.Right).Children.Add(lab);

        return dp;
    }

    /// <summary>
    /// Flips the shared pinned flag and swaps the clicked image to the matching pin icon.
    /// </summary>
    private static void PushPinToggle(object sender, MouseButtonEventArgs e)
    {
        GlobHost.IsPinned = !GlobHost.IsPinned;
        ((Image)sender).Source = UI.GetUIIcon(GlobHost.IsPinned ? "white-pin-in" : "white-pin-out", 12);
    }

    /// <summary>
    /// Tiny labels use normal weight, 85 percent of the font size and a smaller top margin; other
    /// labels are bold. The TextBlock goes into mUIMap so DataToScreen can refresh its text.
    /// </summary>
    private FrameworkElement MakeGLabel(GLabel gl)
    {
        var cr = new TextBlock
        {
            Text       = gl.Value.ToString(),
            Margin     = Geo.Thk(1, gl.Tiny ? 1 : 2, 1, -2),
            FontWeight = gl.Tiny ? FontWeights.Normal : FontWeights.Bold,
            Padding    = Geo.Thk(0)
        };

        if (gl.Tiny)
            cr.FontSize *= 0.85;

        if (gl.Centered)
            cr.HorizontalAlignment = HorizontalAlignment.Center;

        mUIMap[gl] = cr;
        return cr;
    }

    [SuppressMessage("Major Code Smell", "S3776:Cognitive Complexity of methods should not be too high")]
    private FrameworkElement MakeGTextBox(GTextBox gt)
    {
        // A numeric Step selects a spinbox and ReadOnly selects a read-only display. Only the
        // remaining case builds an editable TextBox, which shows "-varies-" for mixed values and
        // commits its text only when focus is lost.
        if (!double.IsNaN(gt.Step))
            return MakeSpinbox(gt);

        if (gt.ReadOnly)
            return MakeReadonlyBox(gt);

        var tb = new TextBox
        {
            Text                = gt.Varying ? "-varies-" : gt.Value?.ToString() ?? "",
            MinWidth            = 60,
            Padding             = Geo.Thk(1, 1, 1, 1),
            BorderThickness     = new(0),
            ToolTip             = gt.ToolTip,
            MaxWidth            = 150,
            SnapsToDevicePixels = true,
            Background          = FBrush.CtrlBgrd,
            MaxLength           = gt.MaxLength
        };

        tb.LostFocus += (_, _) =>
                        {
                            if (tb.IsLoaded)
                                gt.Value = tb.Text; // IsLoaded Suppresses inadvertent updates on misfire 
                        };

        mUIMap[gt] = tb;
        MungFrameworkElement(tb, gt);

        // Narrow edits put the label beside the box in a two-column row that Make can align.
        // Otherwise the label sits above a box at least 120 pixels wide.
        if (gt.NarrowEdit)
        {
            var outer = new Grid { Margin = Geo.Thk(0, 6, 0, 0) }.AddCells(2);
            outer.Add(MakeLabel(gt.Name, true), 0, 0);
            outer.Add(DropShadow(tb),           0, 1);
            return outer;
        }

        tb.MinWidth        = 120;

        var hold = new StackPanel { Orientation = Orientation.Vertical };
        hold.Add(MakeLabel(gt.Name, false)).Add(DropShadow(tb));

        return hold;
    }

    [SuppressMessage("Minor Code Smell", "S1125:Boolean literals should not be redundant")]
    private FrameworkElement MakeReadonlyBox(GTextBox gt)
    {
        FrameworkElement dvm;

        // Markdown content is rendered into a Border. DataToScreen renders it again through its
        // Border case.
        if (gt.IsMarkdown)
        {
            // This is a Markdown renderer
            var decorator = new Border 
            {
                Child = gt.Value.ToString()!.Render()
            };

            mUIMap[gt] = decorator;
            return decorator;
        }

        // Regular readonly text box, used for more than just displaying text
        var box = new TextBox
        {
            Text = gt.Value.ToString(),
            Background = Brushes.Transparent,
            BorderThickness = Geo.Thk(0),
            IsEnabled = false,
        };

        dvm = box;
        mUIMap[gt] = dvm;
        // With a blank name only the disabled, transparent box is returned. Otherwise it sits next
        // to a gray label in a two-cell grid. In both cases mUIMap points at the box.
        return gt.Name.IsBlank() ? MungFrameworkElement(box, gt)
                   : MungFrameworkElement(new Grid { Margin = Geo.Thk(0) }.AddCells(2).Also(g => g.Add(MakeLabel(gt.Name, true).Also(l => l.Foreground = BA.Clr(0xFF606063).ToBrush()), 0, 0)
                       .Add(box, 0, 1)), gt);
    }

    private static FrameworkElement MakeGHyperlink(GHyperlink gh)
    {
        // The bullet is part of the text, and the whole stretched panel takes the click under a
        // hand cursor.
        var tbl = new TextBlock { Text = "• " + gh.Name, Foreground = Brushes.Blue, Margin = Geo.Thk(0) };
        var decorator = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch, Cursor = Cursors.Hand,
            Margin = Geo.Thk(0,1,0,-1)};
        decorator.Add(tbl);

        // Clicking a Hyperlink either calls some bound action or changes the current selection
        if (gh.Destination is null)
            decorator.MouseDown += (_,_) => gh.Action();
        else
            decorator.MouseDown += (_, _) => BHub.Selection = gh.Destination;

        // Make hyperlink look 'clicky' - underlined when hovering
        tbl.MouseEnter += (_, _) => tbl.TextDecorations = TextDecorations.Underline;
        tbl.MouseLeave += (_, _) => tbl.TextDecorations = null;
        return MungFrameworkElement(decorator, gh);
    }

    private static FrameworkElement MakePrompt(GPrompt gp)
    {
        // Prompts are wrapped at 180 pixels in small brown text.
        var tblk = new TextBlock
        {
            Text = gp.Value?.ToString() ?? null, TextWrapping = TextWrapping.Wrap, MaxWidth = 180,
            FontSize = 10, Foreground = Brushes.Brown
        };
        return MungFrameworkElement(tblk, gp);
    }

    /// <summary>
    /// Builds a label plus FSpinBox row. The Semantics attribute on the tag's enum member gives a
    /// display scale through UI.GetScale, which is passed to the spinbox and used for the range
    /// shown in the tooltip.
    /// </summary>
    private FrameworkElement MakeSpinbox(GTextBox gt)
    {
        var grid = new Grid { Margin = Geo.Thk(0,6,0,0) }.AddCells(2);
        grid.Add(MakeLabel(gt.Name, true), 0, 0);

        var mi          = typeof(EGTag).GetMember(gt.Tag.ToString())[0];
        var semantic    = mi.GetCustomAttribute<SemanticsAttribute>();
        var scalex      = UI.GetScale(semantic);

        var sb = new FSpinBox(gt.Value.Convert<double>(), gt.Min, gt.Max, gt.Step, scalex, gt.Varying, gt.Decimals, gt.Tag, gt.UpdateOnType)
        {
            NanOK = gt.NanOK
        };

        // Negative Decimals fall back to 2 for rounding the range text. For example Min 0, Max 1,
        // scale 100 and 2 decimals show "0  ►  100".
        var d = gt.Decimals;
        if (d < 0)
            d = 2; 

        if (!gt.Disabled)
        {
            var showme = $"{Math.Round(gt.Min*scalex,d)}  ►  {Math.Round(gt.Max*scalex,d)}";
            // Float and double values add one more localized tooltip line and turn on
            // SpeedModifiers; integer values do not.
            if (gt.Value is double or float)
            {
                showme += "\n"+MiscExtensions.XL(4404);
                sb.SpeedModifiers = true;
            }
            if (gt.ToolTip is string usertip)
                showme = usertip + "\n---\n" + showme;

            // The tooltip goes on the grid, so MungFrameworkElement later leaves it unchanged.
            // Disabled spinboxes get no range tooltip.
            grid.ToolTip = showme.Render(double.NaN, Theme.EFont.Tooltip);
        }
        sb.ValueChanged += (_, _) => gt.Value = sb.Value;
        mUIMap[gt] = sb;
        // These handlers are attached to the spinbox itself and call the owner directly, while
        // MungFrameworkElement attaches queued versions to the wrapping grid.
        sb.MouseEnter += (_, _) => gt.Owner!.OnMouseOverGElem(gt);
        sb.MouseLeave += (_, _) => gt.Owner!.OnMouseOverGElem(GElement.Nil);
        sb.GotFocus   += (_, _) => gt.Owner!.OnFocused(gt);

        grid.Add(DropShadow(sb), 0, 1);
        // Set here because MungFrameworkElement skips IsEnabled for stepped text boxes.
        sb.IsEnabled = !gt.Disabled;
        return MungFrameworkElement(grid, gt);
    }

    private static FrameworkElement DropShadow(FrameworkElement elem)
    {
        // A frozen Freezable cannot be changed afterwards, and WPF can use it without tracking
        // changes.
        var p = new DropShadowEffect
        {
            BlurRadius  = 0.5,
            ShadowDepth = 1,
            Opacity     = 0.35   // needs to be legible
        };
        p.Freeze();
        elem.Effect = p;
        return elem;
    }

    private static ComboBox MakeComboBox()
    {
        // The gray background is a default; MakeGChoices replaces it with the control brush, while
        // font pickers keep it.
        var cb = new ComboBox
        {
            Margin              = Geo.Thk(0, 0, 0, 0),
            Padding             = Geo.Thk(4, 2, 4, 2),
            BorderThickness     = Geo.Thk(0),
            Background          = BA.Clr(221, 221, 221).ToBrush(),
            SnapsToDevicePixels = true
        }.Also(a => ToolTipService.SetShowOnDisabled(a, true)).Also(
            a => ToolTipService.SetShowDuration(a, 60000));
        DropShadow(cb);
        return cb;
    }

    /// <summary>
    /// Labels beside a control are right-aligned, vertically centered and 4 pixels from the
    /// control. Labels above a control get a 3-pixel top margin.
    /// </summary>
    private static Label MakeLabel(string text, bool leftOfItem = false)
    {
        var adj = new Label
        {
            Content = text,
            Margin  = Geo.Thk(0,3,0,0),
            Padding = Geo.Thk(0),
        }.SetFont();

        if (leftOfItem)
            adj.SetMargin(0,0,4,0).Set(HorizontalAlignment.Right).Set(VerticalAlignment.Center);

        return adj;
    }

    /// <summary>
    /// A transparent, borderless button with stretched content, at least 50 pixels wide, so its
    /// Border content supplies the look.
    /// </summary>
    private static Button MungButton(Button b, GElement ge)
    {
        MungFrameworkElement(b, ge);
        b.Background               = Brushes.Transparent;
        b.SnapsToDevicePixels      = true;
        b.MinWidth                 = 50;
        b.BorderThickness          = Geo.Thk(0);
        b.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        return b;
    }

    // If ToolBar is last widget add to it, otherwise start a new ToolBar
    private ToolBar MakeOrGetToolbar()
    {
        ToolBar? toolbar;
        var ns = mPanel.Children.Count;
        if (ns > 0 && mPanel.Children[ns - 1] is ToolBar t)
            return t;

        // Put bold and italic together in a toolbar as toggle buttons
        toolbar = new FToolBar
        {
            Margin = Geo.Thk(-2, 0, 0, 0),
        };
        return toolbar;
    }

    /// <summary>
    /// Nothing is added when the first element is already a header. A GangedGlob, on its own or as
    /// the first glob of a ConcatGlob, gets a caption from the common base type of all its objects
    /// followed by the object count in parentheses. Any other glob gets a header from its object's
    /// type, and no header when Obj is null.
    /// </summary>
    private void ComputeCaption(List<GElement> elems)
    {
        if (elems.Count > 0 && 
            elems.First() is GHeader) 
            return;

        GangedGlob? ganged = null;
        if (mG is GangedGlob ganged0)
            ganged = ganged0;
        else if (mG is ConcatGlob con && con.Globs[0] is GangedGlob gg)
            ganged = gg;

        if (ganged is null)
        { 
            // Captionless
            if (mG.Obj is not null)
                elems.Insert(0, new GHeader(mG.Obj.GetType().XL())); 
            return;
        }
        var objs = ganged.Globs.Select(a => a.Obj).ToArray();
        // The common type is folded pairwise with CommonBase, starting from the first object's
        // type.
        var t    = objs[0].GetType();
        for (var i = 1; i < objs.Length; i++)
        {
            var t2 = objs[i].GetType();
            t = t.CommonBase(t2);
        }

        elems.Insert(0, new GHeader(string.Format("{1} ({0})", objs.Length, t.XL())));
    }

    // Dispatch
    private static void DataToScreen(GElement data, FrameworkElement ctl)
    {
        switch (ctl)
        {
        case FSpinBox spinBox:
            // The using block limits PropMemo's InDataToScreen setting to this assignment.
            using (new PropMemo(spinBox, "InDataToScreen", true))
                spinBox.Value = data.Value.Convert<double>();
            break;

        case ComboBox comboBox:
            if (data is GChoices { Choices: { } } ccf)
            {
                // Tuple-based combos reverse the index map kept in Tag. With map {0:10, 1:20} and
                // value 20, index 1 is selected; a value missing from the map clears the
                // selection.
                if (comboBox.Tag is Dictionary<int, int> map && ccf.Value is int pv)
                    comboBox.SelectedIndex = map.Where(p => p.Value == pv).Select(p => p.Key).DefaultIfEmpty(-1).First();
                else if (ccf.Value is int index && ccf.Choices is not IList<GChoiceItem>)
                {
                    // Plain lists treat an int value as an index, and an out-of-range index clears
                    // the selection.
                    if (index.Between(0, ccf.Choices.Count - 1))
                        comboBox.SelectedItem = ccf.Choices[index];
                    else
                        comboBox.SelectedIndex = -1;
                }
                else
                {
                    // GChoiceItem lists are searched by value equality; when nothing matches, the
                    // current selection is kept.
                    var i = ccf.Choices.OfType<GChoiceItem>().ToList()
                               .IndexOf(item => item.Value.Equals(ccf.Value));
                    if (i != -1)
                        comboBox.SelectedIndex = i;
                }
            }
            break;

        // Only real CheckBox controls backed by a GCheckBox are refreshed; a non-bool value shows
        // unchecked.
        case CheckBox checkBox when data is GCheckBox gCheckBox:
            checkBox.IsChecked = gCheckBox.Value is bool b && b;
            break;

        case TextBox textBox:
            textBox.Text = data.Value.ToString();
            break;

        case TextBlock textBlock:
            textBlock.Text = data.Value.ToString();
            break;

        case Slider slider:
            slider.Value = data.Value.Convert<double>();
            break;

        case Border border when data is GTextBox { IsMarkdown: true }:
            border.Child = Markdown.Render(data.Value.ToString());
            break;
        }
    }

    private Label Adjust(Label a)
    {
        a.FontFamily = mFont;
        return a;
    }

    private static FrameworkElement MakeGPickFont(GPickFont gp)
    {
        var holder = new StackPanel { Orientation = Orientation.Vertical };
        var cb = MakeComboBox();
        // An element named exactly "Font" gets no label, only a top margin on the combo.
        if (gp.Name != "Font")
            holder.Add(MakeLabel(gp.Name));
        else
            cb.SetMargin(0, 6, 0, 0);

        holder.Add(cb);
        // Lists the source names of the system font families in sorted order; the chosen name is
        // written back as a string.
        cb.ItemsSource = Fonts.SystemFontFamilies.Select(a => a.Source).Sorted().ToArray();
        cb.ToolTip = gp.ToolTip;
        cb.IsEnabled = !gp.Disabled;
        cb.SelectedItem = gp.Value;
        cb.SelectionChanged += (_, _) => gp.Value = (string)cb.SelectedItem;

        return holder;
    }

    /// <summary>
    /// Two layouts exist: a label above a slider, or, for OneLine elements, a fixed-width
    /// right-aligned label next to a 200-pixel slider.
    /// </summary>
    private FrameworkElement MakeGSlider(GSlider gs)
    {
        // This is the vertical slider usually used for color control
        if (!gs.OneLine)
        {
            var sp0 = new StackPanel { Orientation = Orientation.Vertical };
            if (!gs.NoLabel)
                sp0.Add(MakeLabel(gs.Tag.XL()));

            var ticks = 1.0;
            var snap  = gs.Snap;
            // A maximum of 1000 switches to ticks every 100 with snapping turned off; otherwise
            // ticks are 1 apart and snapping follows the element's Snap.
            if (gs.Max.EQ(1000))
            {
                ticks =   100;
                snap  = false;
            }

            var sl = new Slider
            {
                Minimum = gs.Min,
                Maximum = gs.Max,
                Value   = gs.Value.Convert<double>(),
                MinWidth = 130,
                IsSnapToTickEnabled = snap,
                TickFrequency = ticks,
                Foreground = Brushes.Black,
            };

            if (gs.ShowTicks)
            {
                sl.TickPlacement = TickPlacement.BottomRight;
            }

            if (gs.NoLabel)
                sl.Margin = new Thickness(0, 4, 0, 0);

            // This layout writes through SetField("Value", ...), while the one-line layout below
            // assigns Value directly.
            sl.ValueChanged += (_, e) => gs.SetField("Value", e.NewValue);
            sp0.Add(sl);
            mUIMap[gs] = sl;
            return sp0;
        }

        // This is the slider stretching horizontally on EditText form
        {
            var sp1 = new StackPanel { Orientation = Orientation.Horizontal };
            var kids = sp1.Children;
            var label = new Label { Content = gs.Name, HorizontalContentAlignment = HorizontalAlignment.Right, Width = 60,
                                    Margin = Geo.Thk(8,0,4,0), Padding = Geo.Thk(0) };
            kids.Add(Adjust(label));
            var sl = new Slider
            {
                Minimum = gs.Min,
                Maximum = gs.Max,
                Value   = (double)gs.Value,
                Width = 200,
                Margin = Geo.Thk(4,1,1,0),
            };
            sl.ValueChanged += (_, e) => gs.Value = e.NewValue;
            sp1.Children.Add(sl);
            mUIMap[gs] = sl;
            return sp1;
        }
    }

    private FrameworkElement MakeGSeparator(GSeparator se)
    {
        // Makes debugging easier. Displays a label.
        string name = se.Name;

        // Selection and navigation separators open a textured frame. Any other tag produces a
        // full-width group title label.
        switch (se.Tag)
        {
        case EGTag.Selection or EGTag.Navigation:
            // Remove stacked panels
            while (mPanelStack.Count > 0)
                mPanel = mPanelStack.Pop();

            mPanelStack.Push(mPanel);

            var sp1 = new StackPanel
            {
                Margin = Geo.Thk(6,2,6,8)
            };

            var outer = new Border
            {
                Background = se.Tag == EGTag.Selection ? sSelectPanelBgrd : sNavPanelBgrd,
                Margin     = Geo.Thk(-8,6,-8,-8), 
                Child      = sp1
            };

            mPanel.Children.Add(outer);
        
            // Subsequent items go in the frame
            mPanel = sp1;
            // Returns null because the frame was already added to the panel.
            return null!;

        default:
            var label = new Label
            {
                Background  = FBrush.GroupDivBgrd,
                Foreground  = Brushes.White,
                Content     = name,
                Padding     = Geo.Thk(6,0,0,0),
                Margin      = Geo.Thk(-8,10,-8,2) // Top vertical margin needs to be bigger than Gutter
            };
            return Adjust(label);
        }
    }

    /// <summary>
    /// Shows a "name: value" row, with doubles and floats rounded to FX.Env.UIDecimals places. It
    /// is not entered into mUIMap, so DataToScreen does not refresh it.
    /// </summary>
    private FrameworkElement MakeGInfo(GInfo ge)
    {
        var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };
        var kids       = stackPanel.Children;
        var label      = new Label { Content = ge.Name + ": ", HorizontalAlignment = HorizontalAlignment.Right, Width = 50 };
        kids.Add(Adjust(label));

        var value = ge.Value.ToString();
        if (ge.Value is double d)
            value = d.ToS((int)FX.Env.UIDecimals);
        if (ge.Value is float f)
            value = f.ToS((int)FX.Env.UIDecimals);
        kids.Add(Adjust(new () { Content = value }));
        stackPanel.MouseEnter += (_, _) => ge.Owner!.OnMouseOverGElem(ge);
        stackPanel.MouseLeave += (_, _) => ge.Owner!.OnMouseOverGElem(GElement.Nil);
        return stackPanel;
    }


    /// <summary>
    /// Merges the panel's last label-plus-box grid with this one. The first label moves above as
    /// its own child, then one row holds the first box, the second label and the second box in
    /// star, auto and star columns. The wrapper tooltips move onto the boxes. If the last child is
    /// not a two-child grid, the new row is returned unchanged.
    /// </summary>
    private static FrameworkElement MakeTextBoxPair(StackPanel sp, FrameworkElement right)
    {
        var   last = sp.Children.Count - 1;
        var   left = (FrameworkElement)sp.Children[last];

        if (left is Grid { Children.Count: 2 } l0)
        {
            sp.Children.RemoveAt(last);

            // The casts expect a Label as the first child of both grids, which MakeSpinbox and the
            // narrow text box layout provide.
            var ol1 = (Label)l0.Children[0];
            var ol2 = l0.Children[1];
            l0.Children.Clear();
            ol1.Set(HorizontalAlignment.Left).SetMargin(0, 3, 0, 0);
            ((FrameworkElement)ol2).ToolTip = left.ToolTip;
            sp.Children.Add(ol1);

            var r = (Grid)right;
            var nl0 = (Label)r.Children[0];
            var nl1 = r.Children[1];
            r.Children.Clear();
            nl0.SetMargin(Gutter, 0, 3, 0).Set(HorizontalAlignment.Center);
            ((FrameworkElement)nl1).ToolTip = right.ToolTip;

            var c = new Grid().AddColumn(1,GridUnitType.Star).AddColumn(1, GridUnitType.Auto).AddColumn(1, GridUnitType.Star)
                              .AddRow(double.NaN, GridUnitType.Pixel);
            return c.Add(ol2,0,0).Add(nl0,0,1).Add(nl1,0,2); 
        }

        return right;
    }

    /// <summary>
    /// Removes the panel's last child, gives it the requested right margin, and returns it with the
    /// new control in a one-row, two-column grid. The panel must have at least one child; buttons
    /// use a 4-pixel gap and Next placards a 1-pixel gap.
    /// </summary>
    private static FrameworkElement MakeHalfButtons(StackPanel sp, FrameworkElement right, int margin)
    {
        var last = sp.Children.Count - 1;

        var left = (FrameworkElement)sp.Children[last];
        var lm   = left.Margin;
        lm.Right    = margin;
        left.Margin = lm;

        sp.Children.RemoveAt(last);

        var g = new UniformGrid { Rows = 1, Columns = 2, Margin = Geo.Thk(0) };
        
        Grid.SetColumn(right, 1);

        g.Children.Add(left);
        g.Children.Add(right);
        return g;
    }
}
