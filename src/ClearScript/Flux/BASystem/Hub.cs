using System.IO;
namespace Flux
{
    /// <summary>The document hub: opens objects in their editors, tells watchers about modified objects,
    /// and holds the hooks the UI installs (UI.Init) for code that does not know the UI</summary>
    public static partial class Hub
    {
        #region Editors
        /// <summary>Adds an editor factory: it opens the object and returns true, or returns false if the object is not its kind</summary>
        public static void RegisterEditor(Func<object, bool> factory)
        {
            if (!sFactories.Contains(factory)) sFactories.Add(factory);
        }
        static readonly List<Func<object, bool>> sFactories = new();

        /// <summary>Opens the object in the editor of the factory that takes it (the latest registered first); false if none does</summary>
        public static bool Edit(object doc)
        {
            for (int i = sFactories.Count - 1; i >= 0; i--)
                if (sFactories[i](doc)) return true;
            FX.Out(EOut.Error, $"No editor opens {doc?.GetType().Name ?? "nothing"}");
            return false;
        }

        public static event EventHandler<object> EditorActivated, EditorClosed;
        /// <summary>An editor of doc became the active one</summary>
        public static void RaiseEditorActivatedEvent(object doc) => EditorActivated?.Invoke(null, doc);
        /// <summary>The editor of doc was closed</summary>
        public static void RaiseEditorClosedEvent(object doc) => EditorClosed?.Invoke(null, doc);
        #endregion

        #region Modified objects
        /// <summary>Tells the sinks watching obj that it changed</summary>
        public static void Modified(object obj)
        {
            if (obj == null || !sWatchers.TryGetValue(obj, out var sinks)) return;
            foreach (var sink in sinks.ToArray()) sink.Modified(obj);
        }

        /// <summary>The sink hears of every Modified(obj)</summary>
        public static void Watch(IModifySink sink, object obj)
        {
            if (!sWatchers.TryGetValue(obj, out var sinks)) sWatchers[obj] = sinks = new();
            if (!sinks.Contains(sink)) sinks.Add(sink);
        }

        /// <summary>The sink stops watching obj (every object when obj is null)</summary>
        public static void Unwatch(IModifySink sink, object obj = null)
        {
            foreach (var key in obj == null ? sWatchers.Keys.ToList() : [obj])
                if (sWatchers.TryGetValue(key, out var sinks) && sinks.Remove(sink) && sinks.Count == 0)
                    sWatchers.Remove(key);
        }
        static readonly Dictionary<object, List<IModifySink>> sWatchers = new(ReferenceEqualityComparer.Instance);

        /// <summary>The selected objects of type T</summary>
        public static List<T> GetSelection<T>() => BHub.SelectedObjects.OfType<T>().ToList();
        #endregion

        #region Hooks (set by UI.Init and the modules)
        /// <summary>Objects are being picked to show a tooltip, not to be selected</summary>
        public static bool PickingForTooltip;
        /// <summary>Shows a big list of choices (caption, header, options, default, noEscape, owner element) and returns the index chosen</summary>
        public static Func<string, string, IList<string>, int, bool, object, int> BigChooser;
        /// <summary>Makes the tooltip element of an object</summary>
        public static Func<object, object> MakeTooltip;
        /// <summary>Runs an action on the UI thread (from any thread)</summary>
        public static Action<Action> UIInvoker = a => a();
        public static Action<EUnit> SetUIUnit = u => FX.DefaultUnit = u;
        public static Func<EUnit> GetUIUnit = () => FX.DefaultUnit;
        /// <summary>Shows a message to the user</summary>
        public static Action<string> DisplayMessage = s => FX.Out(EOut.Info, s);
        /// <summary>Shows a busy cursor until disposed</summary>
        public static Func<IDisposable> CreateHourGlass;
        /// <summary>Runs a document dialog for an object (the dialogs' module sets it)</summary>
        public static Action<EDlg, object> RunDialog = (dlg, obj) => FX.Out(EOut.Error, $"The {dlg} dialog is not in this program");
        /// <summary>Runs the dialog that locks an object against changes</summary>
        public static Action<object> RunAegisDlg;
        /// <summary>Wraps the document objects of a report's data source for its scripts (values stay as they are until a script API sets it)</summary>
        public static Action<Dictionary<string, object>> APIWrapper = _ => { };
        /// <summary>The text of a machine code file (a machine module sets the converter of its binary format; until then the file is read as text)</summary>
        public static Func<string, string> MCBtoTXT = File.ReadAllText;
        /// <summary>The open settings dialog refreshes its controls</summary>
        public static Action RefreshSheafUI = () => { };
        /// <summary>A machine configuration changed (the configuration views update)</summary>
        public static Action ConfigChanged = () => { };
        #endregion
    }

    /// <summary>An object told of changes through Hub.Modified for the objects it watches (Hub.Watch)</summary>
    public interface IModifySink
    {
        void Modified(object obj);
    }
}
