namespace Flux;

/// <summary>The union of a list of closed plines, as a method of the list</summary>
public static class PlineUnion
{
    /// <summary>The union of the plines (Boolean.Union)</summary>
    public static IList<Pline> Union(this IList<Pline> plines) => Boolean.Union(plines).ToList();
}
