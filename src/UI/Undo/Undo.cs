namespace Flux;

/// <summary>
/// Undo and redo for the active document (<see cref="Site"/>). Each <see cref="Mark"/> ends a step: the site's
/// state is captured and pushed on its <see cref="IUndoSite.Done"/> list. Marks inside a <see cref="Frame"/> make
/// one step, marked when the outermost frame ends.
/// </summary>
public static class Undo
{
    public enum EUndoEvent { Mark, Undo, Undone = Undo, Redo, Redone = Redo }

    /// <summary>Told after each mark, undo and redo.</summary>
    public static event Action<EUndoEvent> Events;

    /// <summary>The document whose steps are recorded, or null; a site without history gets its current state as the first one.</summary>
    public static IUndoSite Site
    {
        get => sSite;
        set
        {
            sSite = value;
            if (value != null && value.Done.Count == 0 && value.Capture(null, "", null) is IUndoSnapshot first)
                value.Done.Add(first);
        }
    }

    /// <summary>Ends a step described by <paramref name="description"/>; <paramref name="param"/> goes to the site's capture.</summary>
    public static void Mark(string description, object param = null)
    {
        if (sSite == null || sApplying) return;
        if (sFrames > 0)
        {
            sFrameParam ??= param;
            return;
        }
        var snapshot = sSite.Capture(sSite.Done.LastOrDefault(), description, param);
        if (snapshot == null) return;
        sSite.Done.Add(snapshot);
        Clear(sSite.Undone);
        Events?.Invoke(EUndoEvent.Mark);
    }

    /// <summary>Takes back the last step; false when there is none.</summary>
    public static bool Revert()
    {
        if (sSite == null || sSite.Done.Count < 2) return false;
        var historical = sSite.Done[^1];
        sSite.Done.RemoveAt(sSite.Done.Count - 1);
        sSite.Undone.Add(historical);
        Apply(sSite.Done[^1], historical);
        Events?.Invoke(EUndoEvent.Undo);
        return true;
    }

    /// <summary>Does again the last step taken back; false when there is none.</summary>
    public static bool Redo()
    {
        if (sSite == null || sSite.Undone.Count == 0) return false;
        var snapshot = sSite.Undone[^1];
        sSite.Undone.RemoveAt(sSite.Undone.Count - 1);
        Apply(snapshot, sSite.Done[^1]);
        sSite.Done.Add(snapshot);
        Events?.Invoke(EUndoEvent.Redo);
        return true;
    }

    /// <summary>The Undo and Redo commands (the start adds this as the first command handler, so an editor that
    /// handles them itself comes first).</summary>
    public static bool HandleCmd(ECmd cmd, object[] data)
        => cmd switch { ECmd.Undo => Revert(), ECmd.Redo => Redo(), _ => false };

    /// <summary>Forgets the history of a closed document.</summary>
    public static void Dispose(IUndoSite site)
    {
        if (site == null) return;
        Clear(site.Done);
        Clear(site.Undone);
        if (sSite == site) sSite = null;
    }

    /// <summary>A scope whose marks make one step, described by the frame.</summary>
    public sealed class Frame : IDisposable
    {
        public Frame(string description)
        {
            mDescription = description;
            if (sFrames++ == 0) sFrameParam = null;
        }

        public void Dispose()
        {
            if (mDisposed) return;
            mDisposed = true;
            if (--sFrames == 0) Mark(mDescription, sFrameParam);
        }

        private readonly string mDescription;
        private bool mDisposed;
    }

    private static void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical)
    {
        sApplying = true;
        try { sSite.Apply(snapshot, historical); }
        finally { sApplying = false; }
    }

    private static void Clear(List<IUndoSnapshot> list)
    {
        foreach (var s in list.OfType<IDisposable>()) s.Dispose();
        list.Clear();
    }

    private static IUndoSite sSite;
    private static int sFrames;
    private static object sFrameParam;
    private static bool sApplying;
}
