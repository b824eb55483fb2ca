namespace Flux
{
	/// <summary>Sequences taken two neighbours at a time</summary>
	public static class PairExtensions
	{
		/// <summary>The function of each item and the next one (n-1 results for n items)</summary>
		public static IEnumerable<R> SelectPair<T, R>(this IEnumerable<T> items, Func<T, T, R> fn)
		{
			using var e = items.GetEnumerator();
			if (!e.MoveNext()) yield break;
			var prev = e.Current;
			while (e.MoveNext())
			{
				yield return fn(prev, e.Current);
				prev = e.Current;
			}
		}
	}
}
