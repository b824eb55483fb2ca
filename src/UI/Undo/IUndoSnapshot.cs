namespace Flux;

/// <summary>A stored state of an <see cref="IUndoSite"/>.</summary>
public interface IUndoSnapshot
{
    /// <summary>What the step that led to this state did.</summary>
    string Description { get; }

    IUndoSite Site { get; }
}
