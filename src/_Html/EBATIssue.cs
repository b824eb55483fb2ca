namespace Flux
{
	/// <summary>Why a tool of the pickers cannot (or should not) be chosen for a bend (flags; 0: none).</summary>
	[Flags]
	public enum EBATIssue
	{
		None			= 0,
		/// <summary>No pieces of it in stock</summary>
		KNoRes			= 1,
		/// <summary>The tool is switched off in the inventory</summary>
		KNotActive		= 2,
		/// <summary>The tool lacks the angle sensors the bend needs</summary>
		KNotArmed		= 4,
		/// <summary>The stock cannot make the length the bend needs</summary>
		KStockTooSmall	= 8,
		/// <summary>A mount of it would overlap another mount</summary>
		KOverlaps		= 16,
		/// <summary>It cannot be mounted in the tools above or below it</summary>
		KNoLink			= 32,
		/// <summary>The bend's force is over its load limit</summary>
		KOverweight		= 64,
		/// <summary>A hem block that cannot flatten this hem</summary>
		KBlockHemm		= 128,
	}
}
