/*
 * Collects the application's shared UI services in one static class. It reports modifier keys,
 * which tests can set by hand, and holds the current length unit together with its scales, legends
 * and formatting. It loads and caches images, icons, vector drawings and texture brushes from
 * resources under "wad:ui/", can mask or dim those images, and runs small pickers and dialogs. It
 * places windows clear of registered avoid rects and detects a second running instance through a
 * named mutex and pipe. Init wires the Hub, Glob and Figure callbacks once, and setting Unit
 * raises UnitChanged, which Init hooks to refresh the Glob.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Flux.Internal;
using w = System.Windows;
using DrawingPoint = System.Drawing.Point;

#nullable disable warnings

namespace Flux
{
    /// <summary>The global source of user input UI</summary>
    [PStatic]
    public static class UI 
    {
        // In Testing mode, the key of the following bools must be set manually.
        private static bool mAltPressed;
        /// <summary>
        /// In Testing mode the value comes from the setter; otherwise the setter is ignored and the
        /// live state of either Alt key is read.
        /// </summary>
        public static bool AltPressed
        {
            get => BA.Testing ? mAltPressed 
                              : w.Input.Keyboard.IsKeyDown(Key.LeftAlt) 
                                || w.Input.Keyboard.IsKeyDown(Key.RightAlt);
            set => mAltPressed = value;
        }
        /// <summary>
        /// Plain settable state; nothing in this class writes it, and the static constructor uses
        /// it as the owner of the Aegis dialog.
        /// </summary>
        public static Window ActiveWindow { get; set; }
        public static Application App { get; set; }
        public static bool AppActive { get; set; }
        /// <summary>
        /// Ctrl has no testing override here and reads whatever BA reports.
        /// </summary>
        public static bool CtrlPressed => BA.CtrlPressed;

        /// <summary>
        /// Cursor loaded from the "wad:ui/cursor/empty.cur" resource on first access, then reused.
        /// </summary>
        private static System.Windows.Forms.Cursor mEmptyCursor;
        public static System.Windows.Forms.Cursor EmptyCursor 
        {
            get
            {
                // The resource stream is disposed once the Cursor has been built from it, so the
                // Cursor is built before leaving the using scope.
                if (mEmptyCursor == null)
                {   using var stm = BA.OpenRead("wad:ui/cursor/empty.cur");
                    mEmptyCursor = new System.Windows.Forms.Cursor(stm);
                }
                return mEmptyCursor;
            }
        }

        public static bool IsSomeMenuOpen;

        private static EUnit mUnit;
        /// <summary>
        /// The unit that every length, weight, area and load conversion in this class reads through
        /// Inch, UnitScale and GetScale.
        /// </summary>
        public static EUnit Unit
        {
            get => mUnit;
            set
            {
                // Assigning the same unit again does nothing, so the updates and the event below
                // fire only on a real change.
                if (mUnit == value)
                    return;
                mUnit = value;
                // With a part editor open, the unit is stored on that part's info; otherwise it
                // becomes the application default.
                if (PartEditor.Current == null)
                    FX.DefaultUnit = value;
                else
                    PartEditor.Current.Part.Info.Unit = value;
                DocumentTab.It?.UpdateTab();
                ToolTray.Update();
                // Init subscribes Glob.Refresh here when it is called with displayGlob.
                UnitChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Changes the unit and raises UnitChanged without touching the default unit, the part
        /// info, the document tab or the tool tray.
        /// </summary>
        public static EUnit UnitX
        {
            set
            {
                if (mUnit == value)    return;
                mUnit = value;
                UnitChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        [Used]
        public static event EventHandler UnitChanged;

        /// <summary>This is for legacy values, for drawings, not for use with New Design until further notice</summary>
        public static double GetScale(SemanticsAttribute attr)
        {
            // Legacy scale: a null attribute gives 1, Value_Angle gives 180/π, Percent gives 100,
            // and only in inch mode are lengths, areas, weights and speeds scaled; Length turns
            // 25.4 into 1, Area turns 645.16 into 1, and Weight is multiplied by 2.2. Unlike
            // GetScale(ESemantics), Percent is 100 here and loads are never scaled.
            if (attr == null) return 1;
            switch (attr.Value)
            {
                case ESemantics.Value_Angle: return 180 / System.Math.PI; // ToDeg
                case ESemantics.Percent:    return 100;
                default:
                    if (!Inch)  return 1;
                    switch (attr.Value)
                    {
                        case ESemantics.YLen: 
                        case ESemantics.Length: return 1 / 25.4;
                        case ESemantics.Area: return 1 / 25.4 / 25.4;
                        case ESemantics.Weight:  return 2.2;
                        case ESemantics.Speed: return 1 / 25.4;
                        default: return 1;
                    }
            }
        }

        /// <summary>Returns, for example, "s" for CSecs and "mm" or "in" for Length, depending on the current unit</summary> 
        public static string GetUnitLegend(ESemantics semantics)
        {
            // Rot and Value_Angle share the degree sign; semantics with no case here give null, so
            // callers must handle a missing legend.
            switch (semantics)
            {
                case ESemantics.Rot:
                case ESemantics.Value_Angle:    return "°";
                case ESemantics.Percent:        return "%";
                case ESemantics.Length: 
                case ESemantics.YLen:           return Inch ? "in" : "mm";
                case ESemantics.Weight:         return Inch ? "lbs" : "kg";
                case ESemantics.Speed:          return Inch ? "in/s" : "mm/s";
                case ESemantics.Area:           return Inch ? "sq in" : "sq mm";
                case ESemantics.CSecs:          return "s";
                case ESemantics.DistrLoad:      return Inch ? "ton/ft" : "kN/m";
                case ESemantics.PointLoad:      return Inch ? "ton" : "kN";
                case ESemantics.Value_AngVel:   return "deg/s";
                default:                        return null;
            }
        }
        /// <summary>
        /// A null attribute gives a null legend rather than throwing.
        /// </summary>
        public static string GetUnitLegend(SemanticsAttribute attr) => attr == null ? null : GetUnitLegend(attr.Value);

        /// <summary>Show all dimensions in inches</summary>
        public static bool  InchDebug => Debug.GetBool(EDbg.InchDebug);
        /// <summary>
        /// True only for Metric_Inch; any other unit is treated as millimetres by the properties
        /// below.
        /// </summary>
        public static bool  Inch   => Unit == EUnit.Metric_Inch;
        /// <summary>Scale for converting LENGTH values to the current unit</summary>
        public static double UnitScale => Unit == EUnit.Metric_Inch ? (1 / 25.4) : 1;
        /// <summary>
        /// Inch values get one more decimal than millimetres because each inch unit is 25.4 times
        /// larger.
        /// </summary>
        public static int      UnitPrecision => Unit == EUnit.Metric_Inch ? 3 : 2;
        public static string UnitName => Unit == EUnit.Metric_Inch ? "in" : "mm";
        /// <summary>
        /// Not simply the negation of Inch: it is true only for Metric_mm, so a third EUnit value
        /// would make both false.
        /// </summary>
        public static bool  Metric => Unit == EUnit.Metric_mm;
        /// <summary>Convert to string and consider the current length unit</summary>
        public static string ToSLen(double f) => (f * UnitScale).ToS(UnitPrecision);

        /// <summary>
        /// Test value for ShiftPressed, used only while BA.Testing is set.
        /// </summary>
        private static bool mShiftPressed;
        public static bool ShiftPressed
        {
            // Same testing switch as AltPressed, for either Shift key.
            get => BA.Testing ? mShiftPressed 
                              : w.Input.Keyboard.IsKeyDown(Key.LeftShift) 
                                || w.Input.Keyboard.IsKeyDown(Key.RightShift);
            set => mShiftPressed = value;
        }

        /// <summary>
        /// Rectangles that NudgeToAvoid moves windows away from and InAvoidRect tests against;
        /// created on the first AddAvoidRect, so it stays null until then.
        /// </summary>
        static List<Bound2> sAvoidRects;
        /// <summary>Add rect to the avoid rects.</summary>
        public static void AddAvoidRect(Bound2 rect) { (sAvoidRects ??= new()).Add(rect);}
        /// <summary>
        /// Ask if a file with a certain Filename should be overwritten.
        /// Returns true if the user confirms.
        /// </summary>
        public static bool AskBeforeOverwrite(string file)
        {
            // Only an explicit Yes counts as confirmation; any other result means do not
            // overwrite.
            var answer = MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes, 898.XL(), 899.XL(file));
            return (answer == MsgBox.EResult.Yes);
        }

        /// <summary>
        /// Values that are not a Color are cast to double, so they must be boxed doubles; a boxed
        /// int would throw an InvalidCastException at the cast.
        /// </summary>
        public static void AnimateProps(DependencyObject elem, double seconds, Action completed, params Object[] props)
        {// props are pairs of a DependencyProperty and its target value; the value may be a Color or a double
            // One storyboard holds every animation, so all properties share the same duration and
            // start together.
            Storyboard sb = new();
            var anyAxis = new Duration(TimeSpan.FromSeconds(seconds));
            // Steps by two because the array alternates property and value; an odd length would
            // read past the end on the last pair.
            for (int i = 0; i < props.Length;  i += 2)
            {
                DependencyProperty dp = (DependencyProperty)props[i];
                AnimationTimeline anm;
                object vv = props[i + 1];
                if (vv is Color c)
                    anm = new ColorAnimation(c, anyAxis);
                else
                    anm = new DoubleAnimation((double)props[i+1], anyAxis);
                Storyboard.SetTarget(anm, elem);
                Storyboard.SetTargetProperty(anm, new PropertyPath(dp));
                sb.Children.Add(anm);
            }
            // The callback runs once the whole storyboard has finished, not per property.
            if (completed != null)
                sb.Completed += (_, _) => completed();
            sb.Begin();
        }

        /// <summary>Show Color32 dialog. If cancel pressed, input color is returned.</summary>
        public static Color32 ChooseColor(Window owner, Color32 input)
        {
            // The result is whatever the dialog's Color holds after it closes; the dialog is built
            // from input.
            var dlg = new ColorChooser(owner, input);
            BA.RunDialog(dlg);
            return dlg.Color;
        }

        /// <summary>Show Linetype dialog. If cancel pressed, input is returned</summary>
        public static ELType ChooseLinetype(Window owner, ELType input)
        {
            // Same pattern as ChooseColor: the returned value is read from the dialog after it
            // closes.
            var dlg = new LinetypeChooser(owner, input);
            BA.RunDialog(dlg);
            return dlg.LType;
        }

        [Used]
        public static event EventHandler MainWindowMoved;
        /// <summary>
        /// A new throwaway object is passed as the sender, so handlers cannot use the sender to
        /// tell who raised it.
        /// </summary>
        public static void FireMainWindowMoved() => MainWindowMoved?.Invoke(new object(), EventArgs.Empty);

        /// <summary>
        /// Prefix that the image helpers below put before relative paths such as
        /// "icons/16/name.png".
        /// </summary>
        public const string ImageRoot = "wad:ui/";

        /// <summary>
        /// Looks up "wad:ui/info/" plus the file name.
        /// </summary>
        public static BitmapSource GetInfoImage(string filename) => GetFluxImage("info/" + filename);

        /// <summary>
        /// Returns null when the resource cannot be opened; nothing is cached here, the callers do
        /// the caching.
        /// </summary>
        public static BitmapSource GetFluxImage(string filename)
        {
            using var stm = BA.OpenRead(ImageRoot + filename);
            // The stream is copied into a MemoryStream inside LoadBitmapFromStream, so disposing
            // it here does not cut off later decoding.
            return stm == null ? null : LoadBitmapFromStream(stm);
        }

        public enum EIconStyle
        {
            Normal, 
            /// <summary>
            /// Nearly transparent pixels stay as they are; see MakeAlphaMask for the threshold.
            /// </summary>
            AlphaMask, // The icon is filled with the icon glow color. Used for hover and pressed feedback
            Disabled, // Reduces [alpha] to simulate gray
        }

        /// <summary>
        /// Cache shared by all sizes and styles, created on first use and keyed case-insensitively.
        /// </summary>
        private static Dictionary<string, BitmapSource> sIcons;
        /// <summary>
        /// A blank name returns null without touching the cache.
        /// </summary>
        public static BitmapSource GetUIIcon(string name, int size = 16, EIconStyle style = EIconStyle.Normal)
        {
            if (name.IsBlank())  return null;
            // The key joins name, size and style, so "save", 16, Normal becomes "save16Normal";
            // names that end in digits can collide with other size combinations.
            string key = name + size + style;
            sIcons ??= new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
            // Misses are added whatever their value, so a missing icon is cached as null and not
            // looked up again. The derived styles call this method for the Normal image, so the
            // Normal version is cached too, and a null Normal gives a null derived image. An
            // unlisted style value caches null.
            if (!sIcons.TryGetValue(key, out var image))
                sIcons.Add(key, image = style switch
                {
                    EIconStyle.Normal => GetFluxImage($"icons/{size}/{name}.png"),
                    EIconStyle.AlphaMask => MakeAlphaMask(GetUIIcon(name, size, EIconStyle.Normal), Theme.IconGlowColor),
                    EIconStyle.Disabled => MakeDisabled(GetUIIcon(name, size, EIconStyle.Normal)),
                    _ => image
                });
            return image;
        }
        /// <summary>
        /// Always fetches the 16-pixel Normal style.
        /// </summary>
        public static Image Icon(string name) => GetUIIcon(name, 16).ToImage();

        // Get a list of installed machines of the same type as mc
        public static IList<MCIndex> GetMachines(Machine mc)
        {   
            // The machine class name with "Machine" and "7K" removed gives the type to match, so
            // BendMachine becomes "Bend".
            string type = mc.GetType().Name.Replace("Machine", "").Replace("7K", "");
            // Without the SFDelem permit, the installed machines of that type are returned, sorted
            // by Id.
            if (!Permit.SFDelem) return MCIndex.Installed.Where(a => a.Type == type).OrderBy(a => a.Id).ToList();
            // With the permit, the DelemInit list is returned as it is, without filtering by type.
            return DelemInit.InstalledMachines;
        }

        // Mode icons are cached separately for normal and disabled display
        static readonly Dictionary<EMode, BitmapSource> sModes = new();
        /// <summary>
        /// Second cache for the disabled versions, so a mode can have both versions cached at once.
        /// </summary>
        static readonly Dictionary<EMode, BitmapSource> sModesDisabled = new();
        public static BitmapSource GetModeIcon(EMode mode, bool disabled = false)
        {
            // Choosing the dictionary first keeps the normal and disabled images apart under the
            // same mode key.
            var dic = disabled ? sModesDisabled : sModes;
            if (!dic.TryGetValue(mode, out var img))
            {
                // The file name is the enum name, so the mode Foo loads "wad:ui/modes/Foo.png".
                img = GetFluxImage("modes/" + mode + ".png");
                // Every mode except None falls back to default.png; None keeps a null image.
                if (mode != EMode.None && img == null)
                    img = GetFluxImage("modes/default.png");
                // Dimming is done once on the loaded image, and the result is what gets cached.
                if (disabled) img = MakeDisabled(img);
                dic[mode] = img;
                return img;
            }
            else
                return img;
        }

        /// <summary>
        /// Shape icons and shape descriptions are cached apart because the same .vdwg file is drawn
        /// differently depending on iIcon.
        /// </summary>
        static readonly Dictionary<ShapeId, FrameworkElement> sShapeIcons = new();
        static readonly Dictionary<ShapeId, FrameworkElement> sShapeDescs = new();
        /// <summary>
        /// Shape files are named by the numeric value of the ShapeId, for example
        /// "wad:ui/shapes/12.vdwg". A FrameworkElement can have only one visual parent, so the same
        /// cached element is returned to every caller.
        /// </summary>
        public static FrameworkElement GetShapeImage(ShapeId shape, bool iIcon = true)
        {// The first request creates on the fly - from now on reuse the object
            var dic = iIcon ? sShapeIcons : sShapeDescs;
            if (!dic.TryGetValue(shape, out var img))
                dic[shape] = img = GetVecImage("wad:ui/shapes/" + (int)shape + ".vdwg", iIcon);
            return img;
        }

        /// <summary>
        /// Pattern files are named by the enum name and always use the non-icon rendering.
        /// </summary>
        static readonly Dictionary<EPattern, FrameworkElement> sPatterns = new();
        public static FrameworkElement GetPatternImage(EPattern p)
        {// The first request creates on the fly - from now on reuse the object
            if (!sPatterns.TryGetValue(p, out var img))
                sPatterns[p] = img = GetVecImage("wad:ui/patterns/" + p + ".vdwg", false);
            return img;
        }

        /// <summary>
        /// Keyed by the full resource path given by the caller.
        /// </summary>
        static readonly Dictionary<string, Border> sVecImgTTs = new();
        /// <summary>
        /// The border takes the drawing's own size, so the tooltip fits the vector image without
        /// further layout.
        /// </summary>
        public static Border GetVecImageWithBorder(string ttFilePath)
        {// The first request creates on the fly - from now on reuse the object
            if (!sVecImgTTs.TryGetValue(ttFilePath, out var img))
            {
                // The cast below assumes GetVecImage returns a VecdrawPanel, which it does.
                var vi = GetVecImage(ttFilePath, false);
                var b = new Border();
                Bound2 bb = ((VecdrawPanel)vi).DrawBounds;
                b.Width = bb.Width;
                b.Height = bb.Height;
                b.Child = vi;
                sVecImgTTs[ttFilePath] = img = b;
            }
            return img;
        }

        /// <summary>Create a new vector image element from a .vdwg file</summary>
        static FrameworkElement GetVecImage(string path, bool iIcon)
        {
            // Reads the whole .vdwg text into one string and hands it to VecdrawPanel; the using
            // on the reader also disposes the stream.
            var stm = BA.OpenRead(path);
            var sb = new StringBuilder();
            using var rdr = new StreamReader(stm);
            // Reading line by line with AppendLine rebuilds the text with the platform's line
            // endings.
            while (true)
            {
                string line = rdr.ReadLine();
                if (line == null) break;
                sb.AppendLine(line);
            }
            return new VecdrawPanel(sb.ToString(), iIcon);
        }

        /// <summary>
        /// Each rect is grown by 8 before testing, so a point just outside an avoid rect still
        /// counts as inside. No rects registered means false.
        /// </summary>
        public static bool InAvoidRect(Point2 pt)
        {
            if (sAvoidRects == null) return false;
            foreach (var a in sAvoidRects)
                if (a.InflatedL(8).Contains(pt)) return true;
            return false;
        }

        /// <summary>
        /// Bottom edge (largest YMax) over all registered avoid rects.
        /// </summary>
        public static double AvoidRectBottom => sAvoidRects.MaxOrDefault(a => a.YMax);

        /// <summary>Does *not* call SetUIFont</summary>
        public static void Init(Window mainWindow = null, bool displayGlob = true, bool constructGlob = true)
        {
            // The lock and the sInited flag make the setup run only once, even when several
            // threads call Init; later calls do nothing whatever their arguments.
            lock (sInitLock)
            if (!sInited)
            {   sInited = true;
                // With constructGlob, selection changes always reselect the Glob, while an
                // unchanged selection reselects only while the Glob host is closed.
                if (constructGlob)
                {   BHub.SelectionChanged += (_, _) => Glob.Select(BHub.Selection);
                    BHub.SelectionUnchanged += (_, _) => { if (!GlobHost.IsOpen) Glob.Select(BHub.Selection); };
                }
                // With displayGlob, Glob changes are shown through BA.UIPostOnce, and a unit
                // change refreshes the Glob so its values are shown in the new unit.
                if (displayGlob)
                {   Glob.CurrentGlobChanged += (_, _) => BA.UIPostOnce(() => GlobHost.Display(Glob.Current));
                    Glob.ToolTipGlobChanged += (_, _) => BA.UIPostOnce(() => TooltipFrame.Display(Glob.ToolTipSrc));
                    UnitChanged += (_, _) => Glob.Refresh();
                }
                // Hands the Hub the UI versions of its services, so code without UI references can
                // open choosers, tooltips, message boxes, hourglasses and editors through these
                // delegates.
                Hub.BigChooser                 = BigChooser.Display;
                Hub.MakeTooltip                = TooltipPanel.MakeForObj;
                Hub.RegisterEditor(ProgOutputEditorFactory);
                Hub.UIInvoker                  = UIExec;
                Hub.SetUIUnit                  = (EUnit e) => Unit = e;
                Hub.GetUIUnit                  = () => Unit;
                Hub.DisplayMessage             = s => MsgBox.Display(MsgBox.EStyle.OK, FX.AppName, s);
                Hub.CreateHourGlass            = () => new Hourglass();
                // Figure bitmap loading goes through WPF decoding from here on.
                Figure.LoadBitmap              = LoadBitmapFigure;
                if (mainWindow is not null)
                    BA.MainWin = mainWindow;
                // Captures the calling thread's context, so Init must be called on the UI thread
                // for BA.SyncContext to post to it.
                BA.SyncContext = SynchronizationContext.Current;
                FBrush.Init(); 
            }
        }
        /// <summary>
        /// Guards the one-time setup in Init.
        /// </summary>
        private static readonly object sInitLock = new();
        private static bool sInited = false;

        /// <summary>
        /// Returns true if THIS program instance found itself redundant and you should exit.
        /// </summary>
        public static bool IsAlreadyRunning(Application application, string applicationID, string[] args, Action<string[]> argsHandler)
        {
            // Single-instance check keyed by applicationID, which names both the mutex and the
            // pipe.
            Mutex mutex;
            // If the mutex already exists, another instance is running: this one forwards its
            // arguments and shuts down.
            if (Mutex.TryOpenExisting(applicationID, out mutex))// Another instance exists: send the args to its listener
            {
                // No args: send "-wakeup"
                if (args.Length == 0)   args = new string[] { "-wakeup" };
                // "." is the local machine; the pipe is write-only from this side.
                using var pipeClient = new NamedPipeClientStream(".", applicationID, PipeDirection.Out);
                try
                {
                    // Any failure to connect or write is swallowed, and shutdown still goes ahead.
                    pipeClient.Connect(3000);// Wait up to 3 sec to connect
                    // The args are joined with the 7-character marker "[<sep>]", which the
                    // listener splits on; for example {"a","b"} is sent as "a[<sep>]b".
                    var sCommandLine = string.Join("[<sep>]", args);
                    pipeClient.Write(sCommandLine);
                } catch { }
                // Shutdown is requested here, and true tells the caller to stop its own startup.
                application.Shutdown();
                return true;
            }
            // The first instance creates and owns the mutex, so later instances find it with
            // TryOpenExisting.
            mutex = new Mutex(true, applicationID); // Create a new mutex

            // The listener runs on a background task for the life of the process, serving one
            // client per pipe instance.
            Task.Run(() =>
            {// Listen in the background for command lines sent by other instances
                while (true)
                {    // Run this thread forever and accept all incoming messages
                    // A new server pipe is made for each message and disposed at the end of each
                    // loop pass, so the next client can connect.
                    using var listenerPipe = new NamedPipeServerStream(applicationID, PipeDirection.In);
                    listenerPipe.WaitForConnection();
                    // ReadString and Write are extensions that must use the same framing.
                    var commandLine = listenerPipe.ReadString();
                    listenerPipe.Disconnect();
                    // Split the received command line into its args
                    var argList = new List<string>();
                    // Splits on the marker: "a[<sep>]b" first adds "a", and the rest "b" holds no
                    // marker, so it is added and the loop ends, giving {"a","b"}. A message with
                    // no marker yields a single argument.
                    while (true)
                    {
                        int index = commandLine.Index("[<sep>]");
                        if (index == -1) { argList.Add(commandLine); break; }
                        argList.Add(commandLine.Substring(0, index));
                        // Skips the marker, whose length is 7.
                        commandLine = commandLine[(index + 7)..];
                    }
                    // The handler runs on the UI dispatcher at ApplicationIdle priority, so it
                    // never runs on this listener thread.
                    application.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, argsHandler, argList.ToArray());
                }
            });

            // When this application terminates, close the mutex so we can start again
            application.Exit += (_, _) => mutex.Close();

            // False means this process is the first instance and should carry on.
            return false;
        }

        #region Loading BitmapSource
        /// <summary>
        /// Streams that are not MemoryStreams are copied into one first, so the bitmap keeps a
        /// source it controls and the caller may dispose its own stream.
        /// </summary>
        public static BitmapImage LoadBitmapFromStream(Stream stm, bool synchronous = false)
        {
            if (!(stm is MemoryStream))
            {
                var mems = new MemoryStream();
                stm.CopyTo(mems);
                mems.Position = 0;
                stm = mems;
            }
            // BeginInit and EndInit wrap the property settings so they are applied together.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stm;
            // OnLoad makes decoding finish inside EndInit, which LoadBitmapFigure needs before it
            // reads pixels.
            if (synchronous)
                image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // A frozen image can be used from any thread; if it cannot be frozen yet, FreezeBitmap
            // freezes it once its download completes.
            if (image.CanFreeze)
                image.Freeze();// Freeze it ==> Synchronous Loading
            else
                image.DownloadCompleted += FreezeBitmap; // Freeze it when it's ready ==> Asynchronous Loading
            return image;
        }

        /// <summary>
        /// Decodes a stream into a Figure of 24-bit BGR pixels, or returns null if decoding throws.
        /// The stream is always disposed.
        /// </summary>
        public static Figure LoadBitmapFigure(Stream stm)
        {
            BitmapImage image;
            try 
            {
                // Synchronous loading is needed so the pixels exist before the conversion below.
                using (stm) image = LoadBitmapFromStream(stm, synchronous: true);
            }
            catch (System.Exception)
            {
                // Any decoding exception ends in null, with no message.
                return null;
            }
            // Converting to Bgr24 gives three bytes per pixel, which matches Figure.EFmt.BGR.
            var formatConvertedBitmap = new FormatConvertedBitmap(image, w.Media.PixelFormats.Bgr24, null, 0);
            WriteableBitmap writeableBitmap = new WriteableBitmap(formatConvertedBitmap);
            // The buffer size uses the stride, which may be larger than width × 3 because of row
            // padding; the Figure gets the same stride so rows line up.
            byte[] dataBytes = new byte[writeableBitmap.BackBufferStride * image.PixelHeight];
            Figure output = new Figure(Figure.EFmt.BGR, dataBytes, image.PixelWidth, image.PixelHeight, writeableBitmap.BackBufferStride);
            // Called after the using block has disposed the stream.
            output.Filename = stm.GetFilename();
            // The back buffer is locked for the copy so its pointer stays valid while the rows are
            // copied.
            writeableBitmap.Lock();
            Marshal.Copy(writeableBitmap.BackBuffer, output.Data, 0, output.Data.Length);
            writeableBitmap.Unlock();
            return output;
        }
        /// <summary>
        /// A path that is not an existing file returns null instead of throwing.
        /// </summary>
        public static Figure LoadBitmapFigure(string file)
        {
            if (!file.IsFile()) return null;
            using var fl = File.OpenRead(file);
            return LoadBitmapFigure(fl);
        }
        /// <summary>
        /// Runs only for images that could not be frozen at load time, and unsubscribes itself so
        /// it runs at most once per image.
        /// </summary>
        private static void FreezeBitmap(object sender, EventArgs e) // Called in case image couldn't get frozen in LoadBitmapFromStream
        {
            if (sender is BitmapImage image)
            {
                image.DownloadCompleted -= FreezeBitmap;
                // Disposes the MemoryStream made by LoadBitmapFromStream once the image has
                // finished loading.
                image.StreamSource.Dispose(); // Dispose of the stream
                image.Freeze();
            }
        }

        #endregion

        /// <summary>
        /// Sets every pixel that is not nearly transparent to the mask color.
        /// Used for hover and pressed feedback on icons.
        /// </summary>
        private static unsafe BitmapSource MakeAlphaMask(BitmapSource input, Color32 mask)
        {
            // Null input returns null, so a missing icon stays missing in its hover and pressed
            // versions.
            if (input == null) return null;
            // The loop below reads each pixel as one 32-bit BGRA value, so any other format is
            // converted first.
            if (input.Format != PixelFormats.Bgra32) // Convert to 32-bit color format
                input = new FormatConvertedBitmap(input, PixelFormats.Bgra32, null, 0.5);
            // A WriteableBitmap copy is edited, so the cached source image is left unchanged.
            var bitmap = new WriteableBitmap(input);
            bitmap.Lock();
            int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
            // Builds an opaque pixel in BGRA order: alpha 0xFF in the top byte, then R, G and B;
            // red 255, green 128, blue 0 gives 0xFFFF8000.
            uint mask32 = (uint)(0xFF000000L + (mask.R<<16) + (mask.G<<8) + mask.B);
            for (int j = 0; j < h; j++)
            {
                // BackBuffer is treated as an int array, so the byte stride is divided by 4 to
                // reach the start of row j.
                uint* pixels = (uint*)((int*)bitmap.BackBuffer + j * bitmap.BackBufferStride / 4);
                for (int i = 0; i < w; i++)
                {   uint pix = *pixels;
                    // Only pixels with alpha above 0x40 (64 of 255) take the mask color, and every
                    // other pixel keeps its value.
                    if ((pix & 0xFF000000) > 0x40000000)
                        *pixels = mask32;
                    pixels++;
                }
            }
            bitmap.Unlock();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Takes a text that has already been translated; the int overload translates through XL.
        /// </summary>
        private static Button MakeButton(string text, bool isDefault)
        {
            var b = new Button() { Content = text, Focusable = true }.SetFont();
            if (isDefault)
            {
                b.IsDefault = true;
                // Focus is posted rather than set at once; the existing comment gives the reason.
                BA.Post(() => b.Focus()); // Focus must be set here, in order to display it correctly the first time
                b.FontWeight = FontWeights.Bold;
            }
            return b;
        }
        /// <summary>
        /// The int is a string id translated through XL.
        /// </summary>
        public static Button MakeButton(int idStr, bool isDefault = false) => MakeButton(idStr.XL(), isDefault);

        /// <summary>Make a Brush object from its 24-bit color</summary>
        public static Brush MakeBrush(uint color) => BA.Clr(color).ToBrush();

        // Caps the alpha so that the image looks grayed out
        public static unsafe BitmapSource MakeDisabled(BitmapSource input)
        {
            // Null input gives null. The alpha cap means a fully opaque pixel (alpha 255) becomes
            // alpha 69, while a pixel with alpha 30 stays at 30; colors are never changed.
            if (input == null) return null;
            if (input.Format != PixelFormats.Bgra32) // Convert to 32-bit color format
                input = new FormatConvertedBitmap(input, PixelFormats.Bgra32, null, 0.5);
            var bitmap = new WriteableBitmap(input);
            bitmap.Lock();
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;
            for (int j = 0; j < h; j++)
            {
                uint* pixels = (uint*)((int*)bitmap.BackBuffer + j * bitmap.BackBufferStride / 4);
                for (int i = 0; i < w; i++)
                {   uint pix = *pixels;
                    // Alpha is the top byte of the BGRA value.
                    uint a = Math.Min(pix >> 24, 69);
                    // Keeps the low 24 color bits and writes the capped alpha back into the top
                    // byte.
                    pix = (pix & 0xFFFFFF) + (a << 24);
                    *pixels = pix;
                    pixels++;
                }
            }
            bitmap.Unlock();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Remembered split ratios per tag; they live in memory only and are written only by
        /// OnSplitterDragComplete.
        /// </summary>
        [PStatic]
        static Dictionary<string, double> sGridSplits = new();
        /// <summary>Create a grid that has a user-controlled splitter. The split ratio is remembered per tag after the user has dragged it.</summary>
        public static Grid MakeGridWithSplitter(FrameworkElement left, FrameworkElement right, string tag, double ratio = 0.5, bool vertical = false)
        {
            // A ratio already saved for this tag overrides the ratio argument.
            if (sGridSplits.ContainsKey(tag))
                ratio = sGridSplits[tag];

            // The grid has three rows or three columns: the first pane, an auto-sized splitter,
            // and the second pane.
            var grid = new Grid();
            // The tag and the grid are stored on the splitter so the drag handler can find which
            // ratio to save and which grid to measure.
            var splitter = new GridSplitter()
            {
                Background = BA.Clr(160, 160, 168).ToBrush(),
                Focusable = false,
                Tag = Tuple.Create(tag, grid)
            };
            // Star sizes of ratio and 1 − ratio share the space, so 0.3 gives the first pane 30
            // percent of what remains after the splitter.
            if (vertical)
                grid.AddRow(ratio, GridUnitType.Star).AddRow(0, GridUnitType.Auto).AddRow(1 - ratio, GridUnitType.Star);
            else
                grid.AddColumn(ratio, GridUnitType.Star).AddColumn(0, GridUnitType.Auto).AddColumn(1 - ratio, GridUnitType.Star);
            // A vertical layout stacks the panes in rows with a horizontal bar 4 high; otherwise
            // the panes sit side by side with a bar 4 wide.
            if (vertical)
            {
                splitter.Height = 4;
                splitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                splitter.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                grid.Add(left, 0, 0).Add(splitter, 1, 0).Add(right, 2, 0);
            }
            else
            {
                splitter.Width = 4;
                splitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                splitter.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                grid.Add(left, 0, 0).Add(splitter, 0, 1).Add(right, 0, 2);
            }
            // Ratios are saved only when a drag ends, not while it is going on.
            splitter.DragCompleted += OnSplitterDragComplete;// Remember the split ratio

            return grid;
        }
        /// <summary>
        /// Reads the finished pane sizes and stores their ratio under the grid's tag.
        /// </summary>
        static void OnSplitterDragComplete(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var thumb = (GridSplitter)sender;
            // Relies on the Tuple set in MakeGridWithSplitter.
            var (tag, grid) = (Tuple<string, Grid>)thumb.Tag;
            // A side-by-side grid has three column definitions, so more than two means columns;
            // otherwise the row heights are used.
            bool byColumns = grid.ColumnDefinitions.Count > 2;
            var wid0 = byColumns ? grid.ColumnDefinitions[0].ActualWidth : grid.RowDefinitions[0].ActualHeight;
            var wid2 = byColumns ? grid.ColumnDefinitions[2].ActualWidth : grid.RowDefinitions[2].ActualHeight;
            // The ratio is kept between 0.05 and 0.95 and rounded to 0.001, so panes of 300 and
            // 100 save 0.75, and a fully collapsed pane saves 0.05.
            var ratio = (wid0 / (wid0 + wid2)).Clamp(0.05, 0.95).Round(0.001);
            sGridSplits[tag] = ratio; // Save in memory
        }

        /// <summary>Make a TextBlock from the given text and font size.</summary>
        public static TextBlock MakeTextBlock(string text, Theme.EFont size)
            => new TextBlock { Text = text.XL(), Foreground = BA.Clr(51, 51, 55).ToBrush() }.SetFont(size);
        /// <summary>
        /// Translates the string id and uses the default font size.
        /// </summary>
        public static TextBlock MakeTextBlock(int idString) => new TextBlock { Text = idString.XL(), Foreground = BA.Clr(51, 51, 55).ToBrush() }.SetFont();
        public static TextBlock MakeTextBlock(string text) => MakeTextBlock(text, Theme.EFont.Normal);
        /// <summary>Make a rich TextBlock from an FTextBlock</summary>
        public static TextBlock MakeTextBlock(FTextBlock ftb)
        {
            // One Run is made per FTextBlock run, styled by the entry its StyleNo selects; bold
            // and italics are set only when the style has them.
            var b = new TextBlock();
            foreach (var run in ftb.Runs)
            {   var style = ftb.Styles[run.StyleNo];
                var r = new Run(run.Text)
                {   FontSize = style.FontSize,
                    Foreground = style.Foreground.ToBrush(),
                };
                if (style.Bold)   r.FontWeight = FontWeights.Bold;
                if (style.Italics)   r.FontStyle = FontStyles.Italic;
                b.Inlines.Add(r);
            }
            return b;
        }

        /// <summary>
        /// Texture brush cache, created on first use and keyed case-insensitively.
        /// </summary>
        static Dictionary<string, ImageBrush> sBrushes;
        /// <summary>
        /// A blank name returns null. Textures load from "wad:ui/tex/" plus the name and ".png".
        /// </summary>
        public static ImageBrush MakeTexBrush(string imageName)
        {
            if (imageName.IsBlank())   return null;
            sBrushes ??= new Dictionary<string, ImageBrush>(StringComparer.OrdinalIgnoreCase);
            if (!sBrushes.TryGetValue(imageName, out var bsh))
            {   BitmapSource image = GetFluxImage("tex/" + imageName + ".png");
                // The viewport uses the image's pixel size in absolute units, so the texture tiles
                // at its own size instead of stretching.
                bsh = new ImageBrush(image) { Stretch = Stretch.None, TileMode = TileMode.Tile, Viewport = new w.Rect(0, 0, image.PixelWidth, image.PixelHeight), ViewportUnits = BrushMappingMode.Absolute };                
                // Frozen when possible, so the single cached brush can be shared.
                if (bsh.CanFreeze)   bsh.Freeze();
                sBrushes.Add(imageName, bsh);
            }
            return bsh;
        }

        /// <summary>Determine the canvas width & height from its children.</summary>
        public static Size MeasureCanvas(Canvas canv)
        {
            // Size is the largest right and bottom edge of any child, counting from the canvas
            // origin; a child at left 10 with width 40 makes the width at least 50.
            double widMax = 0, htMax = 0;
            // Only FrameworkElement children are counted.
            foreach (var ui in canv.Children.OfType<FrameworkElement>())
            {   ui.Measure(new Size(double.MaxValue, double.MaxValue));
                var sz = ui.DesiredSize;
                // Unset Canvas.Left or Canvas.Top come back as NaN and are treated as 0.
                var xMin = Canvas.GetLeft(ui);    if (xMin.IsNaN()) xMin = 0;
                var yMin = Canvas.GetTop(ui);    if (yMin.IsNaN()) yMin = 0;
                // Children with NaN sizes add nothing to the result.
                if (!sz.Width.IsNaN()) widMax = Math.Max(widMax, (sz.Width  + xMin));
                if (!sz.Height.IsNaN()) htMax = Math.Max(htMax, (sz.Height + yMin));
            }
            return new Size(widMax, htMax);
        }

        /// <summary>Nudge window left/top if window overflows the main window.</summary>
        public static void NudgeIntoView(Window w)
        {
            // Windows whose content is not a UIElement are left where they are. The content is
            // measured with a very large size to get its natural size.
            if (w.Content is UIElement control)
            {   control.Measure(new Size(99999, 99999));
                var size = control.DesiredSize;
                var bnd = BA.RCMain;
                // Keeps a 32-unit margin from the main window's edges on each side, so the window
                // is pushed back in from whichever side it overflows.
                w.Left = w.Left.Clamp(bnd.XMin + 32, bnd.XMax - size.Width - 32); // Clamp on Left nudges it from any side
                w.Top  = w.Top.Clamp(bnd.YMin + 32, bnd.YMax - size.Height - 32);
            }
        }

        /// <summary>w is the bounds to nudge and the avoid rects are all the bounds to avoid</summary>
        public static Point2 NudgeToAvoid(Bound2 w)
        {
            // Returns the new top-left corner for a window of w's size; the window itself is not
            // moved.
            var mainForm = BA.RCMain;
            var (wid, hgt) = (w.Width, w.Height);

            // Never go outside of the main window
            var xf = w.XMin.Clamp(mainForm.XMin, mainForm.XMax - wid);
            // Both the start point and the result are clamped to the main window bounds.
            var yf = w.YMin.Clamp(mainForm.YMin, mainForm.YMax - hgt);
            // Each avoid rect is checked once, in the order it was added.
            if (sAvoidRects != null)
            {
                foreach (var prm in sAvoidRects)
                {
                    // Rects are grown by 16 here, more than the 8 used by InAvoidRect.
                    var rp = prm.InflatedL(16);
                    // The window overlaps the grown rect unless it lies wholly to one side of it.
                    if (!(xf > rp.XMax || xf + wid < rp.XMin || yf > rp.YMax || yf + hgt < rp.YMin))
                    {
                        // Move y either down or up - Move x either right or left
                        double my = ((rp.YMin + rp.YMax) > (mainForm.YMin + mainForm.YMax)) ? rp.YMin - hgt - yf : rp.YMax - yf;
                        // For each axis the window moves to the side of the rect facing the main
                        // window's center: a rect whose center lies past the main window's center
                        // moves the window before the rect, otherwise after it. For a window at x
                        // 100, width 50, and a rect from 120 to 200 in the left half, mx = 200 −
                        // 100 = 100.
                        double mx = ((rp.XMin + rp.XMax) > (mainForm.XMin + mainForm.XMax)) ? rp.XMin - wid - xf : rp.XMax - xf;
                        // Only the axis needing the smaller move is shifted, and the new
                        // coordinate is truncated to a whole number.
                        if (Math.Abs(mx) < Math.Abs(my)) // Move x
                            xf = (int)(xf + mx);
                        else // Move y
                            yf = (int)(yf + my);
                    }
                }
            }
            // Keep inside the main window
            xf = xf.Clamp(mainForm.XMin, mainForm.XMax - wid);
            // Clamped again, because the moves above can push the window outside the main window.
            yf = yf.Clamp(mainForm.YMin, mainForm.YMax - hgt);
            return new Point2(xf, yf);
        }

        /// <summary>Pick one of the installed machines of the same type as old</summary>
        public static Machine PickMC(Machine old)
        {
            // A null machine returns null with no dialog.
            if (old == null) return null;
            var a = GetMachines(old);
            // The index of the current machine in the list is the picker's default.
            int f = a.IndexOf(b => b.Matches(old));
            // Items appear as "Id. Name".
            int index = PickOne(a.Select(b => b.Id + ". " + b.Name), f);
            // Also covers a picker that returns its default unchanged.
            if (index == f) return old; // No change as the selected value is the same as the machine being replaced
            // If the chosen machine cannot be loaded, the old one is kept.
            var newMachine = Machine.Get(a[index].Id, justDescribe: false, silent: false);
            if (newMachine == null)
                return old;
            // The new machine becomes the default for whichever of the bend, fold and cut families
            // it belongs to.
            if (newMachine is BendMachine bendMC)
                BendMachine.Default = bendMC;
            if (newMachine is FoldMachine foldMC)
                FoldMachine.Default = foldMC;
            if (newMachine is CutMachine cutMC)
                CutMachine.Default = cutMC;
            return newMachine;
        }

        /// <summary>Pick one of the items in the argument list.<br />
        /// If 'Cancel' is in the choices and the user presses 'Escape' then the command is cancelled.<br />
        /// Otherwise the item 'None' is returned on 'Escape'.<br />
        /// Each item gets the next letter (or number) as accelerator.</summary>
        public static EGTag PickOne(params EGTag[] choices) => PickOne(false, choices);
        /// <summary>
        /// With useNumbers, accelerators are 1, 2, 3 instead of A, B, C.
        /// </summary>
        public static EGTag PickOne(bool useNumbers, params EGTag[] choices)
        {
            // No choices gives None, and a single choice is returned at once without showing a
            // menu.
            if (choices.Length == 0) return EGTag.None;
            if (choices.Length == 1) return choices[0];
            // A test pre-pick is used once and then cleared, so tests can answer the menu without
            // showing it.
            if (BA.TestPrePick is EGTag c)
            {   BA.TestPrePick = null;
                return c;
            }
            // The mouse position is taken relative to the main window unless that window is
            // minimized.
            var pos = BA.GetMousePos(BA.MainWin.WindowState == System.Windows.WindowState.Minimized ? null : BA.MainWin);
            // A borderless popup at the mouse, placed at least 64 units right of the main window's
            // left edge. Its Tag holds the result and starts as None.
            var window = new Window
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = BA.MainWin,
                Left = Math.Max(pos.X, BA.MainWin.Left + 64),
                Top = pos.Y,
                Effect = new DropShadowEffect(),
                Tag = EGTag.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                SnapsToDevicePixels = true,
                ShowInTaskbar = false,
                Background = FBrush.CtrlBgrd,
                Focusable = true
            };
            // Escape, or a click outside the popup through CloseOnClickOutside, closes it with Tag
            // still None.
            window.KeyDown += (_, e) => { if (e.Key == Key.Escape) window.Close(); };
            window.SetFont().CloseOnClickOutside();
            var stack = new StackPanel { Margin = Geo.Thk(2) };
            var border = new Border { BorderThickness = Geo.Thk(1), BorderBrush = FBrush.DlgBorder, Child = stack };
            // Letters or digits are given out in order only to real items; None entries are
            // skipped and separators use no accelerator.
            char acc = useNumbers ? '1' : 'A';
            foreach (var item in choices)
            {
                // None is never shown as an item.
                if (item == EGTag.None) continue;
                if (item == EGTag.Separator)
                    stack.Add(new Separator());
                else
                {   var b = new MenuItem();
                    // The leading underscore makes the character an access key in WPF, so [Yes,
                    // Separator, No] shows "A  Yes" and "B  No" with A and B as keys.
                    b.Header = $"_{acc++}  {item.XL()}";
                    b.Click += (_, _) => 
                    {
                        // Storing the item in Tag before closing is how the choice reaches the
                        // code after RunDialog.
                        window.Tag = item;
                        window.Close();
                    };
                    stack.Add(b);
                }
            }
            window.Content = border;
            BA.RunDialog(window);
            // RunDialog returns only after the popup has closed.
            var ret = (EGTag)window.Tag;
            // Closing without a choice gives Cancel if Cancel was offered, otherwise None.
            if (ret == EGTag.None && choices.Contains(EGTag.Cancel))
                ret = EGTag.Cancel;
            return ret;
        }
        /// <summary>Return the selected index. Return -1 when the user pressed Escape and returnMinusOnEscape is set.</summary>
        public static int PickOne(IEnumerable<object> choices, int nDefault, bool returnMinusOnEscape = false, uint nColumns = 1)
        {
            // Returns the picker's Selection index; -1 comes only from an Escape when
            // returnMinusOnEscape is set.
            var fp = new SimplePicker(choices, nDefault, nColumns);
            BA.RunDialog(fp);
            BA.MainWin.Focus();
            // Focus returns to the main window before the result is read.
            return returnMinusOnEscape && fp.WasEscapePressed ? -1 : fp.Selection;
        }

        #region ProgOutput Editors

        /// <summary>Opens a ProgOutput in a suitable editor. Returns false if it is not handled by this factory.</summary>
        static bool ProgOutputEditorFactory(object obj)
        {
            // Init registers this with the Hub. Returning false lets other editors try the object;
            // outputs with no kind or no output file are never handled here.
            if (!(obj is ProgOutput prog) || prog.Kind == ProgOutput.EKind.None || prog.OutputFile == null) return false; // Not handled by this factory
            // Open report editors are closed before a new editor is opened.
            ReportEditor.CloseAll();
            switch (prog.Kind)
            {
                case ProgOutput.EKind.MeltefenOutput:
                case ProgOutput.EKind.VelratixNORRANIAExe:
                case ProgOutput.EKind.VelratixReadmeEmail:
                case ProgOutput.EKind.RuleBendsCAMFile:
                    FTextEditor.Open(prog.OutputFile, new FTPanel(), "NC Code|*" + Path.GetExtension(prog.OutputFile));
                    break;
                // An existing output file is opened as a document; otherwise, if there is a
                // template, it is shown as a mini report over the part, and with neither the
                // factory declines.
                case ProgOutput.EKind.WASPExport:
                    if (prog.OutputFile.IsFile())
                        FX.EditDoc(prog.OutputFile);
                    else if (!prog.TemplateFile.IsBlank())
                    {   var report = Report.Load(prog.TemplateFile);
                        // The report source holds only the part under the key "Part", and
                        // Hub.APIWrapper is applied to it before use.
                        var src = new Dictionary<string, object> {["Part"] = prog.Part};
                        Hub.APIWrapper(src);
                        report.View = Report.EView.Mini;
                        report.Source = src;
                        ReportEditor.CloseAll();
                        new ReportEditor(report) { ShowSourceButtons = false }.Show();
                    }
                    else
                        return false;
                    break;
                default:
                    return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Removing a rect that was never added, or before any were added, does nothing.
        /// </summary>
        public static void RemoveAvoidRect(Bound2 b) => sAvoidRects?.Remove(b);

        #region Math Input UI

        /// <summary>Scale for converting values of the given semantics to the current unit.</summary>
        public static double GetScale(ESemantics sem) => sem switch
        {
            ESemantics.Value_Angle => 180 / Math.PI,
            ESemantics.YLen or ESemantics.Length or ESemantics.Speed => UnitScale,
            ESemantics.Weight => Inch ? 2.2 : 1,
            ESemantics.PointLoad => Inch ? 0.11237512742099898 : 1,
            ESemantics.DistrLoad => Inch ? 0.03375 : 1,
            ESemantics.Area => Inch ? UnitScale * UnitScale : 1,
            _ => 1,
        };

        /// <summary>Convert value to a string, scaled and rounded to the given decimals</summary>
        public static string ToS(object value, double scale, int decimals)
        {
            // Null becomes an empty string. Numbers and points are multiplied by scale before
            // formatting; points get a space after each comma.
            if (value == null) return "";
            if (value is double d) return (d * scale).ToS(decimals);
            if (value is float e) return (e * scale).ToS(decimals);
            if (value is Point2 p) return (p * scale).ToS(decimals).Replace(",", ", ");
            if (value is Point3 p3) return (p3 * scale).ToS(decimals).Replace(",", ", ");
            if (value is Size2 p2) return (p2 * scale).ToS(decimals);
            // Numeric strings are parsed and scaled only when scale is not 1; other strings and
            // types come back as ToString.
            if (value is string zu && !scale.EQ(1) && double.TryParse(zu, out var g)) return (g * scale).ToS(decimals);
            return value.ToString();
        }

        /// <summary>
        /// If the key is an enum, the value is scaled to the current unit according to the key's Semantics attribute and formatted,<br />
        /// and the key is translated. Returns true if the value was formatted with 4 decimals.
        /// </summary>
        public static bool ToUI(ref object key, ref object value)
        {
            // Non-enum keys leave both refs unchanged and return false.
            if (key is System.Enum enu)
            {   var info = key.GetType().GetMember(key.ToString());
                var attr = info[0].GetCustomAttribute<SemanticsAttribute>();
                // The scale comes from the enum member's Semantics attribute, and a member without
                // one is treated as Generic, which gives scale 1.
                double scale = GetScale(attr?.Value ?? ESemantics.Generic);
                // Small scales get an extra decimal: in inch mode a Length scales by about 0.0394,
                // so it gets 4 decimals and the method returns true, while a Value_Angle (about
                // 57.3) gets 3.
                int decimals = scale < 0.1 ? 4 : 3;
                value = ToS(value, scale, decimals);
                key = enu.XL();
                return scale < 0.1;
            }
            return false;
        }
        /// <summary>Sets the text of the view's content controls and text blocks to their translated names</summary>
        public static void TranslateCtrls(UIElement view, string prefix)
        {
            // Only non-public instance fields of the view's own type are visited.
            foreach (var field in view.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Fields whose names start with an underscore are never translated.
                if (field.Name.StartsWith("_")) continue;
                // The lookup key is prefix, a dot, then the field name, and fields with no text
                // found are left alone.
                string tag = (prefix + "." + field.Name).EnglishName();
                if (tag.IsBlank()) continue;
                if (Debug.GetBool(EDbg.XLDebug)) tag = $"∆{tag}"; // Mark translated texts when debugging is enabled
                object ctrl = field.GetValue(view);
                if (ctrl is ContentControl cc) cc.Content = tag;
                else if (ctrl is TextBlock tb) tb.Text = tag;
            }
        }
        #endregion

        /// <summary>
        /// Runs the action inline on the UI thread; from any other thread it is sent to the main
        /// window's dispatcher with Invoke, which blocks the caller until the action finishes.
        /// </summary>
        public static void UIExec(Action act)
        {
            if (Environment.CurrentManagedThreadId == BA.UIThreadID)
                act();
            else
                // Hub.UIInvoker (UIExec) may execute on any thread
                BA.MainWin.Dispatcher.Invoke(act);
        }
        /// <summary>Format a length with its unit</summary>
        public static string WithUnit(double f, int decimals = 2) => Unit == EUnit.Metric_Inch ? (f / 25.4).ToS(decimals + 1) + "\"" : f.ToS(decimals) + "mm";

        /// <summary>
        /// Runs before the first use of UI, so the Aegis dialog hook is set even if Init is never
        /// called.
        /// </summary>
        static UI()
        {
            // The dialog's owner is whatever ActiveWindow holds when the hook runs.
            Hub.RunAegisDlg = obj => BA.RunDialog(new AegisLockDlg(obj) { Owner = ActiveWindow });
        }
    }
}
