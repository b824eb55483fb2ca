namespace Flux
{
	/// <summary>The cycle time of a fold technology: every step of every stage counted in the machine's time units
	/// (FoldMachine.TimingDict).</summary>
	public static class FTimeComputer
	{
		/// <summary>A timed entry: the fold (its number), side (number × 100), loading (0) or unloading it belongs to,
		/// the unit and how many of it</summary>
		public record Timing(int Index, string Tag, double Count);

		/// <summary>All the steps' timings in the order they play</summary>
		public static List<Timing> GetRawTiming(FoldTech tech)
		{
			var list = new List<Timing>();
			foreach (var st in tech.Stages)
			{
				int index = st switch
				{
					FoldOp op => op.SeqNo + 1,
					FRotateStage r => (tech.Sections.IndexOf(r.To) + 1) * 100,
					FUnloadStage => tech.Ops.Count + 1,
					_ => 0,
				};
				list.AddRange(st.Steps.Where(a => a.Count > 0).Select(a => new Timing(index, a.Tag, a.Count)));
			}
			return list;
		}

		/// <summary>The time spent in each phase (s)</summary>
		public static Dictionary<EFPhase, double> GetSummary(FoldTech tech)
			=> tech.Stages.SelectMany(a => a.Steps).GroupBy(a => a.Phase).ToDictionary(g => g.Key, g => g.Sum(a => a.Duration));

		/// <summary>The cycle time (s)</summary>
		public static double GetTotal(FoldTech tech)
		{
			var dict = tech.FMachine.TimingDict;
			return GetRawTiming(tech).Sum(a => dict.GetValueOrDefault(a.Tag) * a.Count);
		}
	}
}
