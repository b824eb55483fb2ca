namespace Flux
{
	/// <summary>Which ZBW blade carriers a fold uses: none, the left, the right or both</summary>
	public enum EZBWCode { None, Left, Right, Both }
}
