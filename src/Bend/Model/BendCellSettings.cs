namespace Flux
{
	/// <summary>The robot cell's settings of a part's bending (".Cell"): the safety factor the grippers' payload is
	/// reckoned with.</summary>
	public class BendCellSettings(ISheafSite site) : Sheaf(site)
	{
		/// <summary>The payload is the holding force divided by this (2 when not set)</summary>
		public double PayloadSafety
		{
			get => GetSource(SH.CellPayloadSafety) == null ? 2 : Get<double>(SH.CellPayloadSafety);
			set => Set(SH.CellPayloadSafety, value);
		}
	}

	public partial class BendTechSettings
	{
		/// <summary>The robot cell (".Cell")</summary>
		public BendCellSettings Cell => new(Site);
	}
}
