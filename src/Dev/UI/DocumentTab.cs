using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Flux
{
    /// <summary>The document tabs of the main window: one tab per open document editor, showing its icon, name and
    /// description (split on " • ": a click on part i calls EditProps(i)), its skin chooser and its modified mark</summary>
    public class DocumentTab : DockPanel
    {
        public DocumentTab()
        {   It = this;
            Background = BA.Clr(240, 240, 242).ToBrush();
            Children.Add(mTabs);
        }

        /// <summary>The tabs of the main window</summary>
        public static DocumentTab It { get; private set; }

        /// <summary>The main window's title</summary>
        public static string Title
        {   get => BA.MainWin?.Title;
            set { if (BA.MainWin != null) BA.MainWin.Title = value; }
        }

        /// <summary>Every open editor, in tab order</summary>
        public IReadOnlyList<IFluxDocEditor> AllEditors => mEditors;

        /// <summary>The editor of the active tab</summary>
        public IFluxDocEditor Current { get; private set; }

        /// <summary>Adds a tab for the editor and activates it</summary>
        public void Add(IFluxDocEditor editor)
        {   mEditors.Add(editor);
            // The tab is redrawn whenever the editor reports a change of its part.
            if (editor is INotifyPropChanged n)                             // the part got other views (E3SurfaceGlob's Teach)
                n.PWatch((_, p) => { if (p == EProp.Part) UpdateTab(); });
            Activate(editor);
        }

        /// <summary>Makes the editor's tab the active one</summary>
        public void Activate(IFluxDocEditor editor)
        {   if (Current != editor)
            {   Current?.Activate(false);
                Current = editor;
                UI.UnitX = editor?.Unit ?? FX.DefaultUnit;
                editor?.Activate(true);
            }
            UpdateTab();
        }

        /// <summary>Closes the editor's tab unless the editor refuses; the next tab becomes active</summary>
        public bool Close(IFluxDocEditor editor)
        {   if (!editor.Closing())
                return false;
            // The index is taken before removal, so the tab that slides into that place becomes
            // active, or else the new last tab. For example, closing tab 2 of 4 activates the
            // former tab 3.
            var idx = mEditors.IndexOf(editor);
            mEditors.Remove(editor);
            if (Current == editor)
            {   editor.Activate(false);
                Current = null;
                if (mEditors.Count > 0)
                    Activate(mEditors[Math.Min(idx, mEditors.Count - 1)]);
            }
            editor.Closed();
            UpdateTab();
            return true;
        }

        /// <summary>Redraws tab idx, or every tab for -1 (after a name, description, skin or modified state changed,
        /// or to end an edit in place)</summary>
        public void UpdateTab(int idx = -1)
        {   if (idx >= 0 && idx < mEditors.Count && idx < mTabs.Children.Count)
            {   mTabs.Children[idx] = MakeTab(mEditors[idx]);
                return;
            }
            mTabs.Children.Clear();
            foreach (var editor in mEditors)
                mTabs.Children.Add(MakeTab(editor));
        }

        /// <summary>Shows a text box in place of part idx of the editor's description, to edit it</summary>
        public void ReplaceWithTextBox(IFluxDocEditor editor, TextBox tb, int idx)
        {   ReplaceWithControl(editor, tb, idx);
            tb.SelectAll();
        }

        /// <summary>Shows a control in place of part idx of the editor's description, to edit it</summary>
        public void ReplaceWithControl(IFluxDocEditor editor, Control ctl, int idx)
        {   var pos = mEditors.IndexOf(editor);
            // A tab is a Border around a StackPanel, and description parts carry their index in
            // Tag. The control stays in place until the next UpdateTab.
            if (pos < 0 || mTabs.Children[pos] is not Border { Child: StackPanel row })
                return;
            var part = row.Children.OfType<FrameworkElement>().FirstOrDefault(a => a.Tag is int i && i == idx);
            if (part == null)
                return;
            row.Children[row.Children.IndexOf(part)] = ctl;
            ctl.Focus();
            Keyboard.Focus(ctl);
        }

        Border MakeTab(IFluxDocEditor editor)
        {   var active = editor == Current;
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            var icon = LoadIcon(editor.DocIcon);
            if (icon != null)
                row.Children.Add(new Image { Source = icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });

            // Only the active tab shows the description parts and makes them clickable; other tabs
            // show just the name.
            var parts = active ? editor.DocDescription.Split(" • ") : new[] { editor.DocName };
            for (int i = 0; i < parts.Length; i++)
            {   if (i > 0)
                    row.Children.Add(new TextBlock { Text = " • " });
                var text = new TextBlock { Text = parts[i].Trim(), Tag = i, Cursor = active ? Cursors.Hand : null };
                if (active)
                {   var n = i;
                    text.MouseLeftButtonUp += (_, e) => { e.Handled = true; editor.EditProps(n); };
                }
                row.Children.Add(text);
            }
            if (editor.Modified)
                row.Children.Add(new TextBlock { Text = " *" });

            var skins = editor.DocSkins;
            // The skin chooser appears only on the active tab and only when there is more than one
            // skin.
            if (active && skins?.Count > 1)
            {   var chooser = new ComboBox { ItemsSource = skins, SelectedItem = editor.DocSkin, Margin = new Thickness(6, 0, 0, 0), Focusable = false };
                // Reselecting the current skin neither sets it again nor redraws.
                chooser.SelectionChanged += (_, _) => { if (chooser.SelectedItem is string s && s != editor.DocSkin) { editor.DocSkin = s; UpdateTab(); } };
                row.Children.Add(chooser);
            }

            var close = new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0), Focusable = false, Background = null, BorderThickness = new Thickness(0) };
            close.Click += (_, _) => Close(editor);
            row.Children.Add(close);

            var tab = new Border
            {   Child = row, Padding = new Thickness(8, 4, 4, 4), Margin = new Thickness(0, 0, 2, 0),
                Background = (active ? Brushes.White : Brushes.Transparent),
                BorderBrush = Brushes.Gainsboro, BorderThickness = new Thickness(1, 1, 1, 0),
            };
            tab.MouseLeftButtonDown += (_, _) => { if (editor != Current) Activate(editor); };
            return tab;
        }

        static BitmapSource LoadIcon(string name)
        {   using var stm = name == null ? null : BA.OpenRead($"wad:ui/icons/doc/{name}.png");
            if (stm == null)
                return null;
            var bmp = new BitmapImage();
            bmp.BeginInit();
            // OnLoad reads the whole stream during EndInit, so disposing the stream on return is
            // fine. Freeze makes the bitmap read-only.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.StreamSource = stm;
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        readonly List<IFluxDocEditor> mEditors = new();
        readonly StackPanel mTabs = new() { Orientation = Orientation.Horizontal };
    }
}
