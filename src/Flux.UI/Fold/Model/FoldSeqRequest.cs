namespace Flux.Internal
{
	/// <summary>An order of the sides asked of the tooling (FTooler.Retool), each side turned over or not.</summary>
	public class FoldSeqRequest
	{
		/// <summary>A side and whether it is folded with the part turned over</summary>
		public class Side(FoldSection section)
		{
			public FoldSection Section { get; } = section;
			public bool Flipped { get; set; } = section.Flipped;

			/// <summary>The side's folds (their Skipped flags are what the request asks)</summary>
			public List<FoldOp> Ops => Section.Ops;
		}

		/// <summary>An empty request (the sides are added in the order wanted)</summary>
		public FoldSeqRequest() { }

		/// <summary>The technology's present order</summary>
		public FoldSeqRequest(FoldTech tech) => Sides.AddRange(tech.Sections.Select(a => new Side(a)));

		public List<Side> Sides { get; } = [];

		/// <summary>The order of sides to use, as FoldTech.SolutionName names it (null: the sides as listed)</summary>
		public string UseThisSolution { get; set; }
	}
}
