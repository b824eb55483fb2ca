using System.Runtime.CompilerServices;

namespace Flux;

/// <summary>An object whose property changes can be watched.</summary>
public interface INotifyPropChanged
{
    /// <summary>Adds a handler; file and line name the watcher for leak reports.</summary>
    void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0);

    /// <summary>Removes a handler added by <see cref="PWatch"/>.</summary>
    void PUnwatch(PropChangedHandler handler);

    /// <summary>Tells the watchers that <paramref name="prop"/> changed.</summary>
    void PFire(EProp prop);
}
