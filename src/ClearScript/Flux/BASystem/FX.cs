using System.IO;
using System.Collections;
using System.Reflection;
using System.Windows;

namespace Flux
{
    /// <summary>The program: its name and version, messages, settings, commands and file names</summary>
    public static partial class FX
    {
        #region Program
        public const string AppName = "Flux";
        /// <summary>The program's version ("major.minor")</summary>
        public static string Version => $"{sVersion.Major}.{sVersion.Minor}";
        /// <summary>The build number (documents record the build that saved them)</summary>
        public static int BuildNo => Math.Max(0, sVersion.Build);
        static readonly Version sVersion = typeof(FX).Assembly.GetName().Version ?? new Version(1, 0);

        /// <summary>The data folder: 'Data' beside the program unless set (the tests set their own)</summary>
        public static string DataDir { get => sDataDir ??= Path.Combine(AppContext.BaseDirectory, "Data"); set => sDataDir = value; }
        static string sDataDir;

        /// <summary>A Boost session runs one command given at the start (BA.BoostCmd)</summary>
        public static bool BoostSession => !string.IsNullOrWhiteSpace(BA.BoostCmd);
        /// <summary>Administrators see the extra tool slots and settings</summary>
        public static bool AdminMode { get; set; }
        /// <summary>A simulation is playing (views skip their hover feedback meanwhile)</summary>
        public static bool Simulating { get; set; }
        /// <summary>Usage analytics are sent only under a Valdano licence</summary>
        public static bool ValdanoAnalyticsOn => Permit.Valdano;
        /// <summary>The unit of new documents and of windows without a document</summary>
        public static EUnit DefaultUnit { get; set; }
        /// <summary>The half size of the pick box in world units: PickBoxPixels at the view's current zoom</summary>
        public static double PickBoxF => Lux.PixelToWorld(new Point2(PickBoxPixels, 0)).DistTo(Lux.PixelToWorld(new Point2(0, 0)));
        public const double PickBoxPixels = 6;
        /// <summary>A scratch file name for checks that write a file</summary>
        public static string TmpTestFile => Path.Combine(Path.GetTempPath(), "flux-test.tmp");
        #endregion

        #region Messages
        /// <summary>Prints a message: msg is a text number, a key or plain text (translated), formatted with args
        /// (a last Action arg becomes a link). The start sets OutHook to MConsole.Print.</summary>
        public static void Out(EOut kind, object msg, params object[] args)
        {
            string fmt = msg.XL();
            if (OutHook != null) OutHook(kind, args.Length == 0 ? fmt.Replace("{", "{{").Replace("}", "}}") : fmt, args);   // a text with no args is printed as it is
            else Console.WriteLine($"{kind}: {Format(fmt, args)}");
        }
        /// <summary>Where messages go (MConsole.Print once the console is in the build)</summary>
        public static Action<EOut, string, object[]> OutHook;
        static string Format(string fmt, object[] args)
        {
            var a = args.Where(x => x is not Action).ToArray();
            try { return a.Length == 0 ? fmt : string.Format(fmt, a); }
            catch (FormatException) { return fmt; }
        }
        #endregion

        #region Commands
        /// <summary>Issues a command to the handlers, the latest added first, until one handles it</summary>
        public static bool IssueCmd(ECmd cmd, params object[] data)
        {
            Func<ECmd, object[], bool>[] handlers;
            lock (sHandlers) handlers = sHandlers.ToArray();
            for (int i = handlers.Length - 1; i >= 0; i--)
                if (handlers[i](cmd, data)) return true;
            return false;
        }
        public static void AddCmdHandler(Func<ECmd, object[], bool> handler)
        {
            lock (sHandlers) if (!sHandlers.Contains(handler)) sHandlers.Add(handler);
        }
        public static void RemoveCmdHandler(Func<ECmd, object[], bool> handler)
        {
            lock (sHandlers) sHandlers.Remove(handler);
        }
        static readonly List<Func<ECmd, object[], bool>> sHandlers = new();
        #endregion

        #region Helpers
        /// <summary>The translated names of an enum's values in numeric order (aliases once)</summary>
        public static string[] GetEnumNames(Type enumType)
            => Enum.GetValues(enumType).Cast<Enum>().Distinct().OrderBy(a => a).Select(a => a.XL()).ToArray();

        /// <summary>The languages the program speaks, each with its name</summary>
        public static IEnumerable<(ELanguage, string)> Languages
            => Enum.GetValues<ELanguage>().Distinct().Select(a => (a, a.XL()));

        /// <summary>Raised when Env.Language changes</summary>
        public static event EventHandler LanguageChanged;
        internal static void FireLanguageChanged() => LanguageChanged?.Invoke(null, EventArgs.Empty);

        /// <summary>Values equal, and sequences (arrays, lists) equal item by item</summary>
        public static bool Equal(object a, object b)
        {
            if (a is IEnumerable ea && b is IEnumerable eb && a is not string && b is not string)
            {   var la = ea.Cast<object>().ToList();
                var lb = eb.Cast<object>().ToList();
                return la.Count == lb.Count && la.Zip(lb).All(p => Equal(p.First, p.Second));
            }
            return Equals(a, b);
        }

        /// <summary>field, made by make the first time</summary>
        public static T Cached<T>(ref T field, Func<T> make) where T : class => field ??= make();

        /// <summary>The file name without folder and extension (of virtual names too: "ftool:ENW_1.tdata" gives "ENW_1")</summary>
        public static string GetFileNameWithoutExtension(string file)
            => Path.GetFileNameWithoutExtension(file[(file.LastIndexOf(':') + 1)..].Replace('\\', '/'));

        /// <summary>The name with every character a file name cannot hold replaced by '_'</summary>
        public static string SanitizeFilename(string name)
            => string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();

        /// <summary>A destination folder: environment variables (%VAR%) expanded, {0} is the machine id and {1} the part name</summary>
        public static string ExpandPath(string pattern, object machineId, string partName)
        {
            var s = Environment.ExpandEnvironmentVariables(pattern ?? "");
            return s.Replace("{0}", machineId?.ToString()).Replace("{1}", SanitizeFilename(partName ?? ""));
        }

        /// <summary>Asks for the name to save a file of the kind under (suggesting name); false if cancelled</summary>
        public static bool GetSaveFilename(Window owner, FileDialog.EPath kind, out string file, string name = null, params string[] filters)
        {
            var fd = new FileDialog(FileDialog.Mode.Save, kind) { FileName = name == null ? null : SanitizeFilename(name), Filters = filters };
            file = fd.Run(owner) ? fd.FileName : null;
            return file != null;
        }

        /// <summary>Asks for a file of the kind to open (render draws previews where the dialog shows them); false if cancelled</summary>
        public static bool GetOpenFilename(Window owner, FileDialog.EPath kind, out string file, Action<System.Windows.Controls.Border, string> render, params string[] filters)
        {
            var fd = new FileDialog(FileDialog.Mode.Open, kind) { Filters = filters, RenderThumbnail = render };
            file = fd.Run(owner) ? fd.FileName : null;
            return file != null;
        }

        /// <summary>Asks for one or more files of the kind to open; false if cancelled</summary>
        public static bool GetOpenFilenames(Window owner, FileDialog.EPath kind, out string[] files, Action<System.Windows.Controls.Border, string> render, params string[] filters)
        {
            var fd = new FileDialog(FileDialog.Mode.Open, kind) { Filters = filters, RenderThumbnail = render, MultiSelect = true };
            files = fd.Run(owner) ? [.. fd.FileNames] : [];
            return files.Length > 0;
        }

        /// <summary>Opens a file (a text, a report, an attachment) in the program the system opens its kind with</summary>
        public static void EditDoc(string file)
        {
            if (!File.Exists(file)) { Out(EOut.Error, "{0}: no such file", file); return; }
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception e) { Out(EOut.Error, "{0}: {1}", file, e.Message); }
        }

        /// <summary>Places a window at the given offset from the main window's top left corner</summary>
        public static void SetWindowPositionFromTopLeft(Window w, double dx, double dy)
        {
            var rc = BA.RCMain;
            w.WindowStartupLocation = WindowStartupLocation.Manual;
            w.Left = rc.XMin + dx;
            w.Top = rc.YMin + dy;
        }
        #endregion
    }
}
