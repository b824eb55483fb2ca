namespace Flux;

/// <summary>
/// A view model: draws one object of the model into the viewport (through <see cref="Lux"/>) and is what a
/// pick returns. VModels form a tree through <see cref="GetChildVM"/>; a node is shown while it hangs under
/// the scene on display, and hears <see cref="OnShow"/>/<see cref="OnHide"/> when that changes.
/// </summary>
public class VModel
{
    public VModel(object obj)
    {
        Obj = obj;
        Id = ++sLastId;
    }

    /// <summary>The model object drawn.</summary>
    public object Obj { get; }

    /// <summary>Unique number of this VModel.</summary>
    public readonly int Id;

    /// <summary>Highlight of the object; a change redraws it.</summary>
    public EMood Mood
    {
        get => mMood;
        set
        {
            if (mMood == value) return;
            mMood = value;
            Redraw();
        }
    }

    /// <summary>True while this VModel hangs under the scene on display.</summary>
    public bool IsShown => mParents.Count > 0;

    /// <summary>The scene on display.</summary>
    protected static Scene UIScene => Lux.UIScene;

    /// <summary>Draws the object with the <see cref="Lux"/> draw calls.</summary>
    public virtual void Draw() { }

    /// <summary>The n-th child, or null past the last one.</summary>
    public virtual VModel GetChildVM(int n) => null;

    /// <summary>The transform from this VModel's coordinates to its parent's; null for none.</summary>
    public virtual Matrix3 GetXFM() => null;

    /// <summary>The object whose panel shows as tooltip when the mouse rests on this VModel.</summary>
    public virtual object GetTooltipProxy(PickData pick) => Obj;

    /// <summary>Called when the VModel comes on display.</summary>
    protected virtual void OnShow() { }

    /// <summary>Called when the VModel leaves the display.</summary>
    protected virtual void OnHide() { }

    /// <summary>Asks for a new frame showing this VModel's current state.</summary>
    public void Redraw()
    {
        if (IsShown) Lux.Invalidate();
    }

    /// <summary>Tells that <see cref="GetXFM"/> returns a new transform: the VModel is drawn again.</summary>
    protected void XfmChanged() => Redraw();

    /// <summary>Tells a shown VModel that <see cref="GetChildVM"/> returns new children: they come on display.</summary>
    protected void ChildAdded()
    {
        if (!IsShown) return;
        foreach (var child in Children)
            child.Added(Id);
        Lux.Invalidate();
    }

    /// <summary>The VModel was taken away from the parent with id <paramref name="parentId"/>.</summary>
    public void Removed(int parentId)
    {
        if (!mParents.Remove(parentId)) return;
        if (mParents.Count == 0)
        {
            OnHide();
            foreach (var child in Children)
                child.Removed(Id);
        }
        Lux.Invalidate();
    }

    /// <summary>The VModel was taken away from <paramref name="parent"/>.</summary>
    public void Removed(VModel parent) => Removed(parent?.Id ?? 0);

    /// <summary>The VModel hangs under the parent with id <paramref name="parentId"/> (0: the scene).</summary>
    internal void Added(int parentId)
    {
        if (!mParents.Add(parentId) || mParents.Count > 1) return;
        OnShow();
        foreach (var child in Children)
            child.Added(Id);
    }

    /// <summary>The current children.</summary>
    internal IEnumerable<VModel> Children
    {
        get
        {
            for (int n = 0; ; ++n)
            {
                var child = GetChildVM(n);
                if (child == null) yield break;
                yield return child;
            }
        }
    }

    public override string ToString() => $"{GetType().Name}#{Id} {Obj}";

    private EMood mMood;
    private readonly HashSet<int> mParents = [];
    private static int sLastId;
}
