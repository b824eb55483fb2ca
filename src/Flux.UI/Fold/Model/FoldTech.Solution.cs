using Flux.Internal;

namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The order of the sides as a name: the sides' names, a turned-over side marked with ', e.g. "A,B',C,D"</summary>
		public string SolutionName => string.Join(",", Sections.Select(a => a.Flipped ? a.Name + "'" : a.Name));

		/// <summary>Orders the request's sides (and their turn-overs) as the solution name says; sides it does not name
		/// keep their order after those it names</summary>
		static void ApplySolution(FoldSeqRequest req, string name)
		{
			var parts = name.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var named = new List<FoldSeqRequest.Side>();
			foreach (var p in parts)
				if (req.Sides.FirstOrDefault(a => a.Section.Name == p.TrimEnd('\'')) is { } side && !named.Contains(side))
				{
					side.Flipped = p.EndsWith('\'');
					named.Add(side);
				}
			var rest = req.Sides.Except(named).ToList();
			req.Sides.Clear();
			req.Sides.AddRange(named.Concat(rest));
		}
	}
}
