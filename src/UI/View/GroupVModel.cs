namespace Flux;

/// <summary>A named VModel whose children are a fixed list.</summary>
public class GroupVModel : VModel
{
    public GroupVModel(string name, IEnumerable<VModel> children) : base(null)
    {
        Name = name;
        mChildren = [.. children ?? []];
    }

    public readonly string Name;

    public override VModel GetChildVM(int n) => n < mChildren.Count ? mChildren[n] : null;

    /// <summary>Shows one more child.</summary>
    public void AddChild(VModel child)
    {
        mChildren.Add(child);
        ChildAdded();
    }

    /// <summary>Removes all children.</summary>
    public void FlushChildren()
    {
        var old = mChildren.ToList();
        mChildren.Clear();
        old.ForEach(a => a.Removed(this));
    }

    public override string ToString() => $"{Name} ({mChildren.Count})";

    private readonly List<VModel> mChildren;
}
