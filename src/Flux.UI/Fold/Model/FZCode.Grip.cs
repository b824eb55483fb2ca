namespace Flux
{
	/// <summary>
	/// Rubber, Magnet and Vacuum only; the other holds cannot slip.
	/// </summary>
	public static class FZCodeExtensions
	{
		/// <summary>The part can slip in the grip (a pad holds it, not a clamp): it can be re-centred while held</summary>
		public static bool CanSlip(this FZCode.EGrip g) => g is FZCode.EGrip.Rubber or FZCode.EGrip.Magnet or FZCode.EGrip.Vacuum;
	}
}
