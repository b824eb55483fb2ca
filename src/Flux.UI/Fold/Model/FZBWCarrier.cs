namespace Flux
{
	/// <summary>A ZBW blade carrier of the blade holder: 0 and 1 (left, right) carry the blades folding up, 2 and 3
	/// those folding down. The blade holder's settings say how many are fitted (ZBWConfig.ZBWCarriers, filled in that order).</summary>
	public readonly record struct FZBWCarrier(int Index, bool Installed)
	{
		public bool IsLeft => Index % 2 == 0;
		public bool IsDownFold => Index >= 2;
	}
}
