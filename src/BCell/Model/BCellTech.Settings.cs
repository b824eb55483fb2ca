namespace Flux
{
	/// <summary>The cell's settings.</summary>
	public partial class BCellTech
	{
		/// <summary>The robot cell's settings of the part's bending</summary>
		public BendCellSettings Settings => Tech.Settings.Cell;
	}
}
