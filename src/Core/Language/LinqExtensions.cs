using System.Collections.Immutable;

namespace Flux;

/// <summary>Sequence and list helpers beyond System.Linq (see also CollectionExtensions)</summary>
public static class LinqExtensions
{
    /// <summary>The last item, or default if the list is empty</summary>
    public static T Final<T>(this IReadOnlyList<T> list) => list.Count == 0 ? default : list[^1];

    /// <summary>The item at index, or default if the index is out of range</summary>
    public static T SafeGet<T>(this IReadOnlyList<T> list, int index) =>
        list != null && index >= 0 && index < list.Count ? list[index] : default;

    /// <summary>The value for key, or fallback if the key is absent</summary>
    public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue fallback = default) =>
        dict != null && key != null && dict.TryGetValue(key, out var value) ? value : fallback;

    /// <summary>The position of the first item equal to item, or -1</summary>
    public static int IndexOf<T>(this IEnumerable<T> items, T item)
    {
        var cmp = EqualityComparer<T>.Default;
        int i = 0;
        foreach (var a in items)
        {
            if (cmp.Equals(a, item)) return i;
            i++;
        }
        return -1;
    }

    /// <summary>The position of the item with the smallest key (the first of equal ones), or -1 if empty</summary>
    public static int MinIndex<T>(this IEnumerable<T> items, Func<T, double> key)
    {
        int best = -1, i = 0;
        double min = double.MaxValue;
        foreach (var a in items)
        {
            double k = key(a);
            if (best < 0 || k < min) { best = i; min = k; }
            i++;
        }
        return best;
    }

    /// <summary>The largest key, or fallback if the sequence is empty</summary>
    public static TKey MaxOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key, TKey fallback = default)
    {
        var cmp = Comparer<TKey>.Default;
        bool any = false;
        TKey max = fallback;
        foreach (var a in items)
        {
            var k = key(a);
            if (!any || cmp.Compare(k, max) > 0) max = k;
            any = true;
        }
        return max;
    }

    /// <summary>The item with the smallest key (the first of equal ones), or default if the sequence is empty</summary>
    public static T MinByOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
    {
        var cmp = Comparer<TKey>.Default;
        bool any = false;
        T best = default;
        TKey min = default;
        foreach (var a in items)
        {
            var k = key(a);
            if (!any || cmp.Compare(k, min) < 0) { best = a; min = k; }
            any = true;
        }
        return best;
    }

    /// <summary>True if the sequence has no items (that match)</summary>
    public static bool None<T>(this IEnumerable<T> items) => !items.Any();

    public static bool None<T>(this IEnumerable<T> items, Func<T, bool> match) => !items.Any(match);

    /// <summary>Are there more than one item?</summary>
    public static bool Many<T>(this IEnumerable<T> items) => items.Skip(1).Any();

    /// <summary>The items that are not null</summary>
    public static IEnumerable<T> NonNull<T>(this IEnumerable<T> items) where T : class => items.Where(a => a != null);

    /// <summary>True if the two sequences share at least one item</summary>
    public static bool Intersects<T>(this IEnumerable<T> a, IEnumerable<T> b) => b != null && a.Intersect(b).Any();

    /// <summary>True if every item of other is in this sequence</summary>
    public static bool IsSupersetOf<T>(this IEnumerable<T> items, IEnumerable<T> other) => other.All(new HashSet<T>(items).Contains);

    /// <summary>True if both sequences have the same items in the same order (two nulls are equal)</summary>
    public static bool EQ<T>(this IEnumerable<T> a, IEnumerable<T> b) => a == null || b == null ? a == b : a.SequenceEqual(b);

    /// <summary>The items paired with their positions</summary>
    public static IEnumerable<(T Item, int Index)> WithIndices<T>(this IEnumerable<T> items) => items.Select((a, i) => (a, i));

    /// <summary>f applied to every pair (a, b) of an item of this sequence and an item of other</summary>
    public static IEnumerable<TResult> Cartesian<T1, T2, TResult>(this IEnumerable<T1> items, IEnumerable<T2> other, Func<T1, T2, TResult> f) =>
        from a in items from b in other select f(a, b);

    /// <summary>Calls action on the items of both sequences taken pairwise, up to the end of the shorter one</summary>
    public static void Mash<T1, T2>(this IEnumerable<T1> items, IEnumerable<T2> other, Action<T1, T2> action)
    {
        foreach (var (a, b) in items.Zip(other)) action(a, b);
    }

    /// <summary>Cuts the sequence into runs: a run goes on while together(previous, next) holds</summary>
    public static List<List<T>> Split<T>(this IEnumerable<T> items, Func<T, T, bool> together)
    {
        var runs = new List<List<T>>();
        foreach (var a in items)
        {
            if (runs.Count > 0 && together(runs[^1][^1], a)) runs[^1].Add(a);
            else runs.Add([a]);
        }
        return runs;
    }

    /// <summary>The item just before item in the list, or default if item is first or absent</summary>
    public static T Prev<T>(this IList<T> list, T item)
    {
        int i = list.IndexOf(item);
        return i > 0 ? list[i - 1] : default;
    }

    /// <summary>The items that come before item in the sequence (all of them if item is absent)</summary>
    public static IEnumerable<T> Before<T>(this IEnumerable<T> items, T item) =>
        items.TakeWhile(a => !EqualityComparer<T>.Default.Equals(a, item));

    /// <summary>The items that follow item in the sequence (empty if item is absent)</summary>
    public static IEnumerable<T> After<T>(this IEnumerable<T> items, T item) =>
        items.SkipWhile(a => !EqualityComparer<T>.Default.Equals(a, item)).Skip(1);

    /// <summary>The items that follow item (one of them seen as another type) in the sequence (empty if item is absent)</summary>
    public static IEnumerable<T> After<T>(this IEnumerable<T> items, object item) =>
        items.SkipWhile(a => !Equals(a, item)).Skip(1);

    /// <summary>Removes the items that match; returns how many were removed</summary>
    public static int RemoveIf<T>(this IList<T> list, Func<T, bool> match)
    {
        int n = 0;
        for (int i = list.Count - 1; i >= 0; i--)
            if (match(list[i])) { list.RemoveAt(i); n++; }
        return n;
    }

    /// <summary>Removes each of the items from the collection</summary>
    public static void RemoveRange<T>(ICollection<T> list, IEnumerable<T> items)
    {
        foreach (var a in items.ToList()) list.Remove(a);
    }

    /// <summary>Removes the item at index and returns it</summary>
    public static T Pop<T>(this IList<T> list, int index)
    {
        var a = list[index];
        list.RemoveAt(index);
        return a;
    }

    /// <summary>Swaps the items at positions i and j</summary>
    public static void Swap<T>(this IList<T> list, int i, int j) => (list[i], list[j]) = (list[j], list[i]);

    /// <summary>A copy of the array without the item at index</summary>
    public static T[] RemoveAt<T>(this T[] array, int index) => [.. array[..index], .. array[(index + 1)..]];

    /// <summary>Adds the items to the set</summary>
    public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
    {
        foreach (var a in items) set.Add(a);
    }

    /// <summary>The sequence followed by the extra items</summary>
    public static IEnumerable<T> SConcat<T>(this IEnumerable<T> items, params T[] extra) => items.Concat(extra);

    /// <summary>The items' texts joined by the separator</summary>
    public static string JoinStrings<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
    public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);

    /// <summary>The items as an immutable array</summary>
    public static ImmutableArray<T> ToIArray<T>(this IEnumerable<T> items) => [.. items];
}
