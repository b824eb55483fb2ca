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
        /// <summary>Draws a file's preview into a border (used by dialogs that show previews; the system dialog shows its own)</summary>
        public Action<Border, string> RenderThumbnail;

        /// <summary>Shows the dialog; true if the user chose a file (FileName, FileNames) or folder</summary>
        public bool Run(Window owner = null)
        {
            string start = StartDirectory ?? (sDirs.TryGetValue(mPath, out var d) ? d : null);
            CommonItemDialog dlg = mMode switch
            {
                Mode.Save => new SaveFileDialog { FileName = FileName ?? "", OverwritePrompt = true },
                Mode.Folder => new OpenFolderDialog(),
                _ => new OpenFileDialog { Multiselect = MultiSelect },
            };
            if (dlg is Microsoft.Win32.FileDialog fd)
                fd.Filter = string.Join("|", Filters is { Length: > 0 } ? Filters : ["All files|*.*"]);
            if (Directory.Exists(start)) dlg.InitialDirectory = start;
            if (dlg.ShowDialog(owner ?? BA.MainWin) != true) return false;
            (FileName, FileNames) = dlg switch
            {
                OpenFolderDialog f => (f.FolderName, [f.FolderName]),
                OpenFileDialog o => (o.FileName, o.FileNames.ToList()),
                Microsoft.Win32.FileDialog s => (s.FileName, [s.FileName]),
                _ => (null, []),
            };
            sDirs[mPath] = mMode == Mode.Folder ? FileName : Path.GetDirectoryName(FileName);
            return true;
        }

        [PStatic] static Dictionary<EPath, string> sDirs = new();
    }
}
