namespace Flux;

/// <summary>Walks of the VModel tree of a scene that the model panels use.</summary>
public static class SceneExtensions
{
    /// <summary>The VModels from the root down to <paramref name="vm"/> (both included); empty if it is not in the scene.</summary>
    public static List<VModel> GetAncestors(this Scene scene, VModel vm)
    {
        var path = new List<VModel>();
        return scene?.Root != null && Scene.FindPath(scene.Root, vm, path) ? path : [];
    }

    /// <summary>The nearest object of type <typeparamref name="T"/> drawn by a VModel above <paramref name="vm"/>, or a
    /// model's owner part (for T = Part); null if none.</summary>
    public static T GetAncestorObj<T>(this Scene scene, VModel vm) where T : class
    {
        var path = scene.GetAncestors(vm);
        for (int i = path.Count - 2; i >= 0; i--)
        {
            if (path[i].Obj is T t) return t;
            if (path[i].Obj is Model3 { Owner: T owner }) return owner;
        }
        return null;
    }
}
