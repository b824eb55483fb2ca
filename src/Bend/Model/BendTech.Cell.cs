namespace Flux
{
	/// <summary>The robot cell that loads and unloads the brake.</summary>
	public partial class BendTech
	{
		/// <summary>The robot cell (null when the machine has no robot). Setting null drops it: the next read builds it
		/// afresh from the machine's saved layout.</summary>
		public BCellTech Cell
		{
			get => mCell ??= Robotic ? new BM5000Tech(this) : null;
			set => mCell = value;
		}
		BCellTech mCell;
	}
}
