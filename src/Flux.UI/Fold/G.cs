namespace Flux
{
	/// <summary>Constants the fold panels use unqualified (through "using static Flux.G").</summary>
	public static class G
	{
		/// <summary>Half a turn (radians): the limits of the part's unloading turn</summary>
		public const double PI = Math.PI;
	}
}
