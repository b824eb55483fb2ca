namespace Flux;

/// <summary>A document whose changes <see cref="Undo"/> can take back: it captures its state and restores a captured one.</summary>
public interface IUndoSite
{
    /// <summary>Snapshots of the states reached, oldest first; the last one is the current state.</summary>
    List<IUndoSnapshot> Done { get; }

    /// <summary>Snapshots taken back, the next to redo last.</summary>
    List<IUndoSnapshot> Undone { get; }

    /// <summary>The current state, stored as a difference to <paramref name="basis"/> (null for the first);
    /// null when nothing changed since <paramref name="basis"/>.</summary>
    IUndoSnapshot Capture(IUndoSnapshot basis, string description, object param);

    /// <summary>Restores <paramref name="snapshot"/>; <paramref name="historical"/> is the state being left.</summary>
    void Apply(IUndoSnapshot snapshot, IUndoSnapshot historical);
}
