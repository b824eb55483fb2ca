using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Flux
{
    /// <summary>Hands the keys pressed in the main window (and the windows that pass theirs on) to the parts of the UI
    /// that listen. Listeners are asked by the rank of their client, then the latest first, until one takes the key.</summary>
    public static class KeyNotify
    {
        /// <summary>Who listens; a lower value is asked first (a drag in progress before its window, panels before the document)</summary>
        public enum EClient { Drag, Window, Glob, Navigator, CutNavigator, KeyTech, Cmds, ModelView, Drawing, Editor, LayEditor, DocumentCenter, CmdBar, Main }

        /// <summary>Adds a listener: it returns true when it has taken the key</summary>
        public static void Listen(EClient client, Func<Key, bool> watcher)
        {
            StopListening(watcher);
            sListeners.Add((client, watcher));
        }

        public static void StopListening(Func<Key, bool> watcher) => sListeners.RemoveAll(a => a.Watcher == watcher);

        /// <summary>Offers the key to the listeners; true if one took it (the main window's PreviewKeyDown then marks it handled).
        /// A key typed into a focused text box goes to the box: only Escape, Enter, Tab, function keys and Ctrl or Alt chords
        /// are offered then.</summary>
        public static bool Inject(Key key)
        {
            if (Keyboard.FocusedElement is TextBoxBase && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == 0
                && key is not (Key.Escape or Key.Enter or Key.Tab or >= Key.F1 and <= Key.F24))
                return false;
            var order = sListeners.Select((a, i) => (a.Client, a.Watcher, i)).OrderBy(a => a.Client).ThenByDescending(a => a.i).ToList();
            foreach (var (_, watcher, _) in order)
                if (watcher(key)) return true;
            return false;
        }

        static readonly List<(EClient Client, Func<Key, bool> Watcher)> sListeners = new();
    }
}
