namespace Flux.API
{
	/// <summary>The shape groups of the tool catalogue (BTool.Group, written without dashes): CT is the whole catalogue.</summary>
	public enum EBToolShape { CT, Straight, Gooseneck, Acute, Sash, Offset, Hemming, VDie, DoubleVDie, Adapter }
}
