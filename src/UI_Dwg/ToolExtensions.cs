namespace Flux;

/// <summary>Small helpers of the drawing tools.</summary>
public static class ToolExtensions
{
    /// <summary>-1, 0 or 1 as <paramref name="a"/> is below -eps, within eps of 0, or above eps.</summary>
    public static int Sign(this double a, double eps) => a > eps ? 1 : a < -eps ? -1 : 0;

    /// <summary>Sets every element of the array to its default (null for references and nullables).</summary>
    public static void Clear<T>(this T[] array) => Array.Clear(array);

    /// <summary>The index of the first element that matches, or -1.</summary>
    public static int IndexOf<T>(this IList<T> list, Predicate<T> match)
    {
        for (int i = 0; i < list.Count; i++)
            if (match(list[i])) return i;
        return -1;
    }

    /// <summary>The index of the last element that matches, or -1.</summary>
    public static int LastIndexOf<T>(this IList<T> list, Predicate<T> match)
    {
        for (int i = list.Count - 1; i >= 0; i--)
            if (match(list[i])) return i;
        return -1;
    }
}
