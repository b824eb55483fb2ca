using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Flux
{
    /// <summary>The app services: the main window, posting to the UI thread, timers, dialogs, background tasks,
    /// property watching, small value helpers, reflection on dotted paths, colours and the virtual files</summary>
    public static partial class BA
    {
        #region Main window and input state
        /// <summary>The program's main window (set by the start and UI.Init)</summary>
        public static Window MainWin { get => (Window)sMainWin; set => sMainWin = value; }
        static object sMainWin; // an object, so that code checking for a main window runs without WPF (the tests)

        /// <summary>The main window's rectangle in screen units (the work area when it is maximized)</summary>
        public static Bound2 RCMain
        {
            get
            {
                var w = MainWin;
                if (w == null) return new Bound2(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
                if (w.WindowState == WindowState.Maximized)
                {   var wa = SystemParameters.WorkArea;
                    return new Bound2(wa.Left, wa.Top, wa.Right, wa.Bottom);
                }
                return new Bound2(w.Left, w.Top, w.Left + w.ActualWidth, w.Top + w.ActualHeight);
            }
        }

        /// <summary>Set by the tests: the key states are set by hand and test answers stand in for the user</summary>
        public static bool Testing { get; set; }

        /// <summary>The answer the next pick dialog returns without showing (for the tests); cleared when used</summary>
        public static dynamic TestPrePick { get; set; }

        /// <summary>This is a developer's machine (a debugger is attached): extra messages and numbers are shown</summary>
        public static bool DeveloperMC { get; set; } = Debugger.IsAttached;

        /// <summary>The command a Boost session was started with (blank in a normal session)</summary>
        public static string BoostCmd { get; set; } = "";

        static bool mCtrlPressed;
        /// <summary>Is a Ctrl key held? (In Testing mode the value is set by hand.)</summary>
        public static bool CtrlPressed
        {
            get => Testing ? mCtrlPressed : IsKeyDown(Key.LeftCtrl) || IsKeyDown(Key.RightCtrl);
            set => mCtrlPressed = value;
        }
        static bool IsKeyDown(Key key) => Keyboard.IsKeyDown(key);

        /// <summary>Device pixels per WPF unit of the main window</summary>
        public static double DPIScale => MainWin == null ? 1 : VisualTreeHelper.GetDpi(MainWin).PixelsPerDip;

        /// <summary>The mouse position relative to the given visual, or in screen units when it is null</summary>
        public static Point GetMousePos(Visual relativeTo = null)
        {
            var p = System.Windows.Forms.Control.MousePosition;
            var screen = new Point(p.X, p.Y);
            if (relativeTo != null && PresentationSource.FromVisual(relativeTo) != null)
                return relativeTo.PointFromScreen(screen);
            double scale = DPIScale;
            return new Point(screen.X / scale, screen.Y / scale);
        }

        /// <summary>A TextBox with this attached property set commits its text only on Enter</summary>
        public static DependencyProperty NeedsEnterProperty
            => sNeedsEnter ??= DependencyProperty.RegisterAttached("NeedsEnter", typeof(bool), typeof(BA), new PropertyMetadata(false));
        static DependencyProperty sNeedsEnter;
        #endregion

        #region UI thread, posting and timers
        /// <summary>The id of the UI thread (recorded when SyncContext is set)</summary>
        public static int UIThreadID { get; private set; } = Environment.CurrentManagedThreadId;

        /// <summary>The UI thread's synchronization context (UI.Init sets it)</summary>
        public static SynchronizationContext SyncContext
        {
            get => sSync;
            set { sSync = value; UIThreadID = Environment.CurrentManagedThreadId; }
        }
        static SynchronizationContext sSync;

        /// <summary>Runs the action later on the UI thread (at once when there is no UI thread, as in the tests);
        /// the task completes when it has run</summary>
        public static Task Post(Action action)
        {
            var done = new TaskCompletionSource();
            void Run()
            {   try { action(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); throw; }
            }
            if (sSync != null) sSync.Post(_ => Run(), null);
            else if (sMainWin != null) DispatchLater(Run, false);
            else Run();
            return done.Task;
        }

        /// <summary>Runs the action on the UI thread once input and rendering are done; callable from any thread</summary>
        public static void UIPost(Action action)
        {
            if (sMainWin != null) DispatchLater(action, true);
            else Post(action);
        }
        static void DispatchLater(Action action, bool background)
            => MainWin.Dispatcher.BeginInvoke(background ? DispatcherPriority.Background : DispatcherPriority.Normal, action);

        /// <summary>Posts the action unless the same action (method and target) is already waiting to run</summary>
        public static void UIPostOnce(Action action)
        {
            var key = (action.Method, action.Target);
            lock (sPending)
                if (!sPending.Add(key)) return;
            Post(() =>
            {   lock (sPending) sPending.Remove(key);
                action();
            });
        }
        static readonly HashSet<(System.Reflection.MethodInfo, object)> sPending = new();

        /// <summary>Runs the action on the UI thread after the given milliseconds</summary>
        public static void After(int milliseconds, Action action)
            => Task.Delay(milliseconds).ContinueWith(_ => Post(action));

        /// <summary>A timer ticking on the UI thread every given milliseconds, started if asked</summary>
        public static DispatcherTimer MakeTimer(int milliseconds, bool start)
        {
            var t = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            if (start) t.Start();
            return t;
        }

        /// <summary>A new id for BgrdExec: each id runs one task at a time</summary>
        public static int GetNewBgrdTaskId() => Interlocked.Increment(ref sLastTaskId);
        static int sLastTaskId;

        /// <summary>Runs work in the background, cancelling the task still running under the same id;
        /// done is posted to the UI thread when the work finishes without being cancelled</summary>
        public static Task BgrdExec(int taskId, Action<CancellationToken> work, Action done = null)
        {
            var cts = new CancellationTokenSource();
            lock (sTasks)
            {   if (sTasks.TryGetValue(taskId, out var old)) old.Cancel();
                sTasks[taskId] = cts;
            }
            var token = cts.Token;
            return Task.Run(() =>
            {
                try
                {   work(token);
                    if (!token.IsCancellationRequested && done != null) Post(done);
                }
                catch (OperationCanceledException) { }
                catch (Exception e) { Post(() => FX.Out(EOut.Error, e.Message)); }
                finally
                {   lock (sTasks)
                        if (sTasks.TryGetValue(taskId, out var cur) && cur == cts) sTasks.Remove(taskId);
                }
            });
        }
        static readonly Dictionary<int, CancellationTokenSource> sTasks = new();

        /// <summary>Starts a stopwatch that StopTiming reads</summary>
        public static void StartTiming() => sWatch.Restart();
        /// <summary>Prints the time since StartTiming after the label</summary>
        public static void StopTiming(string label)
        {
            sWatch.Stop();
            FX.Out(EOut.Detail, $"{label} {sWatch.Elapsed.TotalMilliseconds:F1} ms");
        }
        static readonly Stopwatch sWatch = new();
        #endregion

        #region Dialogs
        /// <summary>Shows the window as a modal dialog (owned by the main window unless it has an owner); true if it was closed with OK (DialogResult true)</summary>
        public static bool RunDialog(Window dlg)
        {
            if (dlg.Owner == null && MainWin != null && MainWin != dlg && MainWin.IsLoaded)
                dlg.Owner = MainWin;
            sModal.Add(dlg);
            try { return dlg.ShowDialog() == true; }
            finally { sModal.Remove(dlg); }
        }
        static readonly List<object> sModal = new(); // not List<Window>: BA must load without WPF (the tests)

        /// <summary>The modal dialogs open now, innermost last</summary>
        public static IEnumerable<Window> ModalDlgs => sModal.Cast<Window>();
        public static bool IsModalDlgOpen => sModal.Count > 0;
        #endregion

        #region Property watching
        /// <summary>Adds a handler to an event field (a second add of the same handler is reported with its caller's place)</summary>
        public static void PWatch<T>(ref T field, T handler, string file = "", int line = 0) where T : Delegate
        {
            if (field != null && field.GetInvocationList().Contains(handler))
            {   Debug.WarnOnce($"{handler.Method.Name} watches twice ({Path.GetFileName(file)}:{line})");
                return;
            }
            field = (T)Delegate.Combine(field, handler);
        }

        /// <summary>Removes a handler from an event field</summary>
        public static void PUnwatch<T>(ref T field, T handler) where T : Delegate => field = (T)Delegate.Remove(field, handler);

        /// <summary>Sets the field to value; returns true if that changed it</summary>
        public static bool Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }
        #endregion

        #region Values
        public static CultureInfo InvariantCulture => CultureInfo.InvariantCulture;
        public static NumberFormatInfo InvariantFormat => NumberFormatInfo.InvariantInfo;
        public static readonly int[] NoInts = [];
        public static readonly string[] NoStrings = [];
        public static System.Windows.Controls.TextBox[] NoTextBoxes => [];

        /// <summary>Parses a number written with a point or, failing that, in the user's culture</summary>
        public static bool TryParse(string s, out double value)
            => double.TryParse(s, NumberStyles.Float, InvariantCulture, out value) || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        public static bool TryParse(string s, out float value)
        {
            bool ok = TryParse(s, out double d);
            value = (float)d;
            return ok;
        }
        public static bool TryParse(string s, out int value) => int.TryParse(s, NumberStyles.Integer, InvariantCulture, out value);

        /// <summary>Converts a value to T: through T's type converter (so "#FFB050" becomes a Brush), else as a number</summary>
        public static T Convert<T>(object value)
        {
            if (value is T t) return t;
            var conv = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            if (value != null && conv.CanConvertFrom(value.GetType()))
                return (T)conv.ConvertFrom(null, InvariantCulture, value);
            return (T)System.Convert.ChangeType(value, typeof(T), InvariantCulture);
        }

        public static void Swap<T>(ref T a, ref T b) => (a, b) = (b, a);

        /// <summary>Orders a and b so that a &lt;= b</summary>
        public static void Sort<T>(ref T a, ref T b) where T : IComparable<T>
        {
            if (a.CompareTo(b) > 0) Swap(ref a, ref b);
        }

        /// <summary>An array of n copies of value</summary>
        public static T[] MakeArray<T>(T value, int n)
        {
            var a = new T[n];
            Array.Fill(a, value);
            return a;
        }

        /// <summary>Are the angles (radians) the same direction?</summary>
        public static bool AngleEQ(double a, double b) => Math.Abs(Math.IEEERemainder(a - b, 2 * Math.PI)) < 1e-6;

        /// <summary>Does the selection hold (or is it) an object of the type?</summary>
        public static bool SelectionContains(Type type)
            => BHub.Selection switch
            {
                null => false,
                IList list => list.Cast<object>().Any(type.IsInstanceOfType),
                var o => type.IsInstanceOfType(o),
            };

        public static string GetTempFileName() => Path.GetTempFileName();
        #endregion

        #region Colours
        /// <summary>An opaque colour</summary>
        public static Color32 Clr(int r, int g, int b) => new(r, g, b);
        /// <summary>A colour with alpha (alpha first, as in 0xAARRGGBB)</summary>
        public static Color32 Clr(int a, int r, int g, int b) => new(r, g, b, a);
        /// <summary>A colour from 0xAARRGGBB; a 24-bit 0xRRGGBB value (alpha 0) is opaque</summary>
        public static Color32 Clr(uint argb) => new(argb >> 24 == 0 ? argb | 0xFF000000 : argb);
        #endregion
    }
}
