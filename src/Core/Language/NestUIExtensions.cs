namespace Flux
{
    /// <summary>Small helpers the job bar reads its lists and times with</summary>
    public static class NestUIExtensions
    {
        /// <summary>The items other than item</summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item) => items.Where(a => !EqualityComparer<T>.Default.Equals(a, item));

        extension<T>(List<T> list)
        {
            /// <summary>Is the list null or empty?</summary>
            public bool IsDefaultOrEmpty => list == null || list.Count == 0;
        }

        /// <summary>"h:mm:ss", or "m:ss" under an hour</summary>
        public static string ToS(this TimeSpan t)
            => t.TotalHours >= 1 ? $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}" : $"{t.Minutes}:{t.Seconds:00}";
    }
}
