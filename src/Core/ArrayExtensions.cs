namespace Flux;

/// <summary>Helpers on multi-dimensional arrays.</summary>
public static class ArrayExtensions
{
    /// <summary>Sets every cell of the table to value.</summary>
    public static void Fill<T>(this T[,] table, T value)
    {
        for (int i = 0; i < table.GetLength(0); i++)
            for (int k = 0; k < table.GetLength(1); k++)
                table[i, k] = value;
    }
}
