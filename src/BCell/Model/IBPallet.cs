namespace Flux
{
	/// <summary>An item parts lie on: its floor (the rectangle they may cover, in its own frame) and the floor's
	/// height above the cell's floor.</summary>
	public interface IBPallet
	{
		string	Name		{ get; }
		Bound2	Floor		{ get; }
		double	FloorHeight	{ get; }
		bool	IsImmovable	{ get; }
	}
}
