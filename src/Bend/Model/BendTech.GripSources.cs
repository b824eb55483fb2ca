namespace Flux
{
	/// <summary>The holds of the robot cell.</summary>
	public partial class BendTech
	{
		/// <summary>Every hold of the gripper on the part: the cell's pickup, then its regrips (none without a cell)</summary>
		public IEnumerable<IGripSource> GripSources
			=> Cell is not { } c ? [] : c.Regrips.Cast<IGripSource>().Prepend(c.Pickup).Where(a => a != null);
	}
}
