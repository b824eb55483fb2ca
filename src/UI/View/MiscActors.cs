namespace Flux;

/// <summary>The VModels of tools and helpers that draw on top of the document (widgets, previews...).</summary>
public class MiscActors : VModel
{
    private MiscActors() : base(null) { }

    public static MiscActors It => sIt ??= new MiscActors();

    /// <summary>Shows <paramref name="vm"/> until <see cref="Remove"/>.</summary>
    public static void Add(VModel vm)
    {
        if (vm == null || sChildren.Contains(vm)) return;
        sChildren.Add(vm);
        It.ChildAdded();
    }

    /// <summary>Stops showing <paramref name="vm"/>.</summary>
    public static void Remove(VModel vm)
    {
        if (!sChildren.Remove(vm)) return;
        vm.Removed(It.Id);
    }

    public override VModel GetChildVM(int n) => n < sChildren.Count ? sChildren[n] : null;

    private static MiscActors sIt;
    private static readonly List<VModel> sChildren = [];
}
