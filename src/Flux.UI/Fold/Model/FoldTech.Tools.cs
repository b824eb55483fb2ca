namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The ENW tool the jaw is made of (null if it uses none or its tool file is missing)</summary>
		public ENWTool ENWTool => ENWToolName is { } n ? ENWTool.Get(n) : null;

		/// <summary>The length of the ENW jaw (mm): as set (SetENWSize), else as made up for the longest side (see ENWLengthOf)</summary>
		public double ENWLength => mENWComp?.Sum(Math.Abs) ?? Sections.Select(ENWLengthOf).DefaultIfEmpty(0).Max();
	}
}
