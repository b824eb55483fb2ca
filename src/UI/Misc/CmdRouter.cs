using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux
{
    /// <summary>Marks a method that carries out a menu command of its window: the command is the MenuItem's Tag
    /// ("cmd:CSave"). The method is either void M() or bool M(bool execute), which with execute false only tells
    /// whether the command can run now.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CmdSinkAttribute(string cmd) : Attribute
    {
        public string Cmd { get; } = cmd;
    }

    /// <summary>Routes the menu commands of a window to its [CmdSink] methods: a click runs the sink, an opening menu
    /// enables only the items whose sink can run, and the shortcut shown on an item (InputGestureText) runs it too</summary>
    public class CmdRouter
    {
        readonly Dictionary<string, MethodInfo> mSinks = new(StringComparer.OrdinalIgnoreCase);
        object mTarget;

        /// <summary>Collects the [CmdSink] methods of the target's class</summary>
        public void SetTarget(object target)
        {
            mTarget = target;
            mSinks.Clear();
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetCustomAttribute<CmdSinkAttribute>() is { } a)
                        mSinks.TryAdd(a.Cmd, m);
        }

        /// <summary>Runs (execute) or asks about (not execute) a command; false if it has no sink or cannot run now</summary>
        public bool Route(string cmd, bool execute)
        {
            if (cmd == null || !mSinks.TryGetValue(cmd, out var m)) return false;
            if (m.ReturnType == typeof(bool)) return (bool)m.Invoke(mTarget, [execute]);
            if (execute) m.Invoke(mTarget, null);
            return true;
        }

        /// <summary>Routes the window's menu clicks, menu openings and shortcut keys to the window's sinks</summary>
        public void SetMainWindow(Window w)
        {
            SetTarget(w);
            w.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((_, e) =>
            {   if (e.OriginalSource is MenuItem { Tag: string cmd } && Route(cmd, true)) e.Handled = true;
            }));
            w.AddHandler(MenuItem.SubmenuOpenedEvent, new RoutedEventHandler((_, e) =>
            {   if (e.OriginalSource is MenuItem parent)
                    foreach (var item in parent.Items.OfType<MenuItem>())
                        if (item.Tag is string cmd && mSinks.ContainsKey(cmd)) item.IsEnabled = Route(cmd, false);
            }));
            w.PreviewKeyDown += (_, e) =>
            {   var gesture = new KeyGestureConverter();
                foreach (var item in AllItems(FindMenu(w)))
                    if (item.Tag is string cmd && !string.IsNullOrEmpty(item.InputGestureText)
                        && gesture.ConvertFromInvariantString(item.InputGestureText) is KeyGesture g
                        && g.Matches(w, e) && Route(cmd, false))
                    {   Route(cmd, true);
                        e.Handled = true;
                        return;
                    }
            };
        }

        static ItemsControl FindMenu(DependencyObject d)
        {
            if (d is Menu m) return m;
            foreach (var child in LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>())
                if (FindMenu(child) is { } found) return found;
            return null;
        }

        static IEnumerable<MenuItem> AllItems(ItemsControl menu)
        {
            if (menu == null) yield break;
            foreach (var item in menu.Items.OfType<MenuItem>())
            {   yield return item;
                foreach (var sub in AllItems(item)) yield return sub;
            }
        }
    }
}
