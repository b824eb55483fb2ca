namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>Places the back gauges</summary>
		public FoldBGPlacer BGPlacer => mBGPlacer ??= new FoldBGPlacer(this);
		FoldBGPlacer mBGPlacer;

		/// <summary>The ergonomic loading (LTU 7K)</summary>
		public FErgoCentering ErgoCentering => mErgo ??= new FErgoCentering(this);
		FErgoCentering mErgo;

		/// <summary>The part is loaded from a KB40 pallet</summary>
		public bool UsingKB40 => Settings.UsingKB40;
	}
}
