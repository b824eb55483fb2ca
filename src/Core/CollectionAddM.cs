namespace Flux;

/// <summary>AddM of a sequence (beside the params form)</summary>
public static class CollectionAddM
{
    public static void AddM<T>(this ICollection<T> list, IEnumerable<T> items)
    {
        foreach (var item in items.ToList()) list.Add(item);
    }
}
