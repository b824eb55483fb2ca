namespace Flux;

/// <summary>Small helpers on sequences and lists that the UI code chains.</summary>
public static class CollectionExtensions
{
    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }

    /// <summary>A copy of the array with the item at index replaced by value.</summary>
    public static T[] SetItem<T>(this T[] items, int index, T value)
    {
        var copy = (T[])items.Clone();
        copy[index] = value;
        return copy;
    }

    /// <summary>Calls action with each item and its index.</summary>
    public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
    {
        int i = 0;
        foreach (var item in items) action(item, i++);
    }

    /// <summary>The items in reverse order (a copy, so the source may change while it is walked).</summary>
    public static IEnumerable<T> Reversed<T>(this IEnumerable<T> items)
    {
        var list = items.ToList();
        list.Reverse();
        return list;
    }

    /// <summary>The items in ascending order of their default comparer.</summary>
    public static List<T> Sorted<T>(this IEnumerable<T> items)
    {
        var list = items.ToList();
        list.Sort();
        return list;
    }

    /// <summary>Adds the items in order.</summary>
    public static void AddM<T>(this ICollection<T> list, params T[] items)
    {
        foreach (var item in items) list.Add(item);
    }

    /// <summary>True if the sequence is null or has no items.</summary>
    public static bool IsBlank<T>(this IEnumerable<T> items) => items == null || !items.Any();

    public static void AddNonNull<T>(this ICollection<T> list, T item)
    {
        if (item != null) list.Add(item);
    }

    /// <summary>Removes the last item and returns it.</summary>
    public static T RemoveLast<T>(this IList<T> list)
    {
        var last = list[^1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    /// <summary>The index of the first item that matches, or -1.</summary>
    public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> match)
    {
        var i = 0;
        foreach (var item in items)
        {
            if (match(item)) return i;
            i++;
        }
        return -1;
    }

    /// <summary>The items joined by the separator, each enclosed in the quote.</summary>
    public static string ToCSV<T>(this IEnumerable<T> items, string separator = ", ", string quote = "") =>
        string.Join(separator, items.Select(a => quote + a + quote));
}
