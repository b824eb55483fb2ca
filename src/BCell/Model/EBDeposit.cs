namespace Flux
{
	/// <summary>How parts are stacked: in rows and layers (Simple), two parts alternating one by one or layer by layer,
	/// woven (every other row turned), inclined (leaning on each other, in pairs), in a basket, or by hand.</summary>
	public enum EBDeposit { Simple, Alternating, AlternatingBatch, Weave, Inclined, InclinedPair, Basket, Manual }

	public static class EBDepositExtensions
	{
		/// <summary>Does the pattern stack two deposit parts?</summary>
		public static bool TwoParts(this EBDeposit p) => p is EBDeposit.Alternating or EBDeposit.AlternatingBatch or EBDeposit.InclinedPair;
	}
}
