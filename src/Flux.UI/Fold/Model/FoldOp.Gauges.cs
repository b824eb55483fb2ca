namespace Flux
{
	public partial class FoldOp
	{
		/// <summary>The fold's own settings</summary>
		public FoldOpSettings Settings { get; } = new();
	}
}
