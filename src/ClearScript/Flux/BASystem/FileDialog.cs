/*
 * Shows an open, save or folder dialog and remembers, for each EPath, the folder last used, in the
 * static sDirs shared by all instances. Callers set Filters, MultiSelect, StartDirectory and
 * RenderThumbnail, then call Run. Run picks the start folder, then uses either its own WPF preview
 * window (open mode with RenderThumbnail set) or the system dialogs. When the user confirms, it
 * fills FileName and FileNames and stores the chosen folder back in sDirs.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Flux
{
    /// <summary>The open, save and folder dialogs. Each kind of file (EPath) remembers the folder last used for it,
    /// between sessions too.</summary>
    public class FileDialog
    {
        /// <summary>
        /// OpenFile, Load and Pick are aliases with the same value as Open, so any of them behaves
        /// as Open everywhere below.
        /// </summary>
        public enum Mode { Open, OpenFile = Open, Load = Open, Pick = Open, Save, Folder }

        /// <summary>The kinds of files, each with its own remembered folder</summary>
        public enum EPath
        {
            Open, Save, Startup, RecentPrimaryDir, Download, Clipboard, Customize, Attachments, App_Geo, CSV, Obj,
            Parts, PartImport, Jobs, FluxJobs, Layouts, ProjLayouts, NestedDXF, Sheets, Tool, SuctionCup,
            FoldSetup, FixSetups, BSetup, MappingDWG, MappingBend,
        }

        public FileDialog(Mode mode, EPath path = EPath.Open) { mMode = mode; mPath = path; }
        readonly Mode mMode;
        readonly EPath mPath;

        /// <summary>"Description|*.ext;*.ext2" entries; none means all files</summary>
        public string[] Filters;
        public string FileName;
        public List<string> FileNames = [];
        public bool MultiSelect;
        /// <summary>The folder to start in (else the one last used for this kind of file)</summary>
        public string StartDirectory;
        /// <summary>Draws a file's preview into a border: an open dialog given one shows the picked file's preview</summary>
        public Action<Border, string> RenderThumbnail;

        /// <summary>Shows the dialog; true if the user chose a file (FileName, FileNames) or folder</summary>
        public bool Run(Window owner = null)
        {
            // StartDirectory wins; otherwise the folder stored for this EPath, or null when none
            // was stored yet.
            string start = StartDirectory ?? (sDirs.TryGetValue(mPath, out var d) ? d : null);
            if (mMode == Mode.Open && RenderThumbnail != null)
            {   if (!RunWithPreview(owner ?? BA.MainWin, start))
                    return false;
                // The preview window sets FileName to its first picked file, so that file's folder
                // is remembered.
                sDirs[mPath] = Path.GetDirectoryName(FileName);
                return true;
            }
            CommonItemDialog dlg = mMode switch
            {
                Mode.Save => new SaveFileDialog { FileName = FileName ?? "", OverwritePrompt = true },
                Mode.Folder => new OpenFolderDialog(),
                _ => new OpenFileDialog { Multiselect = MultiSelect },
            };
            // OpenFolderDialog is not a Microsoft.Win32.FileDialog, so folders get no filter;
            // joining ["Text|*.txt", "All|*.*"] gives "Text|*.txt|All|*.*".
            if (dlg is Microsoft.Win32.FileDialog fd)
                fd.Filter = string.Join("|", Filters is { Length: > 0 } ? Filters : ["All files|*.*"]);
            // Directory.Exists is false for null or a deleted folder, which leaves the system's
            // own start folder.
            if (Directory.Exists(start)) dlg.InitialDirectory = start;
            // ShowDialog returns bool?, so a cancel gives false and leaves FileName, FileNames and
            // sDirs as they were.
            if (dlg.ShowDialog(owner ?? BA.MainWin) != true) return false;
            (FileName, FileNames) = dlg switch
            {
                OpenFolderDialog f => (f.FolderName, [f.FolderName]),
                OpenFileDialog o => (o.FileName, o.FileNames.ToList()),
                Microsoft.Win32.FileDialog s => (s.FileName, [s.FileName]),
                _ => (null, []),
            };
            // For a folder the chosen path itself is remembered; for a file, its parent folder.
            sDirs[mPath] = mMode == Mode.Folder ? FileName : Path.GetDirectoryName(FileName);
            return true;
        }

        /// <summary>The open dialog with previews (the system's cannot show the program's): the folder's subfolders and
        /// its files of the chosen kind; a picked file is drawn by RenderThumbnail</summary>
        bool RunWithPreview(Window owner, string start)
        {
            var filters = Filters is { Length: > 0 } ? Filters : ["All files|*.*"];
            // Without a usable start folder the window opens in the user's Documents folder.
            var dir = Directory.Exists(start) ? start : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var path = new TextBox { Margin = new Thickness(4) };
            var up = new Button { Content = " .. ", Margin = new Thickness(4) };
            var kinds = new ComboBox { ItemsSource = filters.Select(a => a.Split('|')[0]).ToList(), SelectedIndex = 0, Margin = new Thickness(4) };
            // Extended selection lets Shift and Ctrl pick several files when MultiSelect is set.
            var list = new ListBox { SelectionMode = MultiSelect ? SelectionMode.Extended : SelectionMode.Single, Margin = new Thickness(4) };
            var preview = new Border { Width = 256, Height = 256, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Top };
            var ok = new Button { Content = EGTag.OK.XL(), Width = 90, Margin = new Thickness(4) };
            var cancel = new Button { Content = EGTag.Cancel.XL(), Width = 90, Margin = new Thickness(4), IsCancel = true };
            var win = new Window { Title = EGTag.Open.XL(), Width = 800, Height = 560, Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };

            // Fill lists a folder and updates dir, which the up button and the kind combo reuse.
            void Fill(string folder)
            {   if (!Directory.Exists(folder))
                    return;
                // A folder that does not exist is ignored, so a mistyped path leaves the list
                // unchanged.
                path.Text = dir = folder;
                // The patterns after the last '|' split on ';': "Images|*.png;*.jpg" gives "*.png"
                // and "*.jpg". Max guards a SelectedIndex of -1.
                var kind = filters[Math.Max(kinds.SelectedIndex, 0)].Split('|')[^1].Split(';', StringSplitOptions.RemoveEmptyEntries);
                // Subfolders come first in brackets, then matching files. Distinct drops a file
                // that two patterns match. An unreadable folder empties the list.
                try
                {   list.ItemsSource = Directory.GetDirectories(folder).Order().Select(a => new ListBoxItem { Content = $"[{Path.GetFileName(a)}]", Tag = a })
                        .Concat(kind.SelectMany(k => Directory.GetFiles(folder, k)).Distinct().Order().Select(a => new ListBoxItem { Content = Path.GetFileName(a), Tag = a })).ToList();
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { list.ItemsSource = null; }
            }
            // Only existing files count, so selected subfolders are never returned.
            List<string> Picked() => list.SelectedItems.OfType<ListBoxItem>().Select(a => (string)a.Tag).Where(File.Exists).ToList();
            // The window closes with true only when a file is picked, which makes FileNames[0]
            // below safe.
            void Done() { if (Picked().Count > 0) win.DialogResult = true; }

            // The preview is drawn only for exactly one picked file; any other selection clears
            // it.
            list.SelectionChanged += (_, _) => { if (Picked() is [var file]) RenderThumbnail(preview, file); else preview.Child = null; };
            list.MouseDoubleClick += (_, _) => { if (list.SelectedItem is ListBoxItem { Tag: string t } && Directory.Exists(t)) Fill(t); else Done(); };
            path.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) Fill(path.Text); };
            // At a drive root GetDirectoryName returns null, and Fill then does nothing.
            up.Click += (_, _) => Fill(Path.GetDirectoryName(dir));
            kinds.SelectionChanged += (_, _) => Fill(dir);
            ok.Click += (_, _) => Done();

            var top = new DockPanel();
            DockPanel.SetDock(up, Dock.Right);
            top.Children.Add(up);
            top.Children.Add(path);
            var bottom = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var c in new Control[] { kinds, ok, cancel })
                bottom.Children.Add(c);
            var main = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(bottom, Dock.Bottom);
            DockPanel.SetDock(preview, Dock.Right);
            // The list is added last, so the DockPanel gives it the space left over.
            foreach (var c in new UIElement[] { top, bottom, preview, list })
                main.Children.Add(c);
            win.Content = main;
            Fill(dir);
            if (win.ShowDialog() != true)
                return false;
            FileNames = Picked();
            FileName = FileNames[0];
            return true;
        }

        [PStatic] static Dictionary<EPath, string> sDirs = new();
    }
}
