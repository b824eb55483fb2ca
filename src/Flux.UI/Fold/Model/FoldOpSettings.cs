namespace Flux
{
	/// <summary>The settings of a fold made by hand on its panel: the play (mm, along the gauges) the front and back
	/// gauges leave the part.</summary>
	public class FoldOpSettings
	{
		public float FGXSlack { get; set; }
		public float BGXSlack { get; set; }
	}
}
