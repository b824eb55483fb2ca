namespace Flux
{
	/// <summary>How a deposit lays separator sheets between the layers of its stack: the stack of sheets (a pallet of
	/// the cell), where a sheet is picked from it and dropped on the deposit stack (in the stacks' frames), the
	/// gripper's hold on the sheet.</summary>
	public class BSeparatorInfo(BCDeposit deposit, BCComponent pallet)
	{
		/// <summary>Off: no sheets; Pick: the robot picks them (the operator lays them); Place: it picks and lays them</summary>
		public enum EMode { Off, Pick, Place }

		/// <summary>Which sheet: the one under the first layer, between layers, on top of the last</summary>
		public enum EKind { Bottom, Between, Top }

		/// <summary>What is selected to edit the sheets of a deposit: which sheet, Index among its kind</summary>
		public sealed record Proxy(BSeparatorInfo Info, EKind Kind = EKind.Between, int Index = 0);

		public BCDeposit	Deposit		{ get; } = deposit;
		/// <summary>The component holding the stack of sheets</summary>
		public BCComponent	Pallet		{ get; set; } = pallet;
		public BSeparator	Sheet		{ get; set; } = BSeparator.All[0];
		public EMode		Mode		{ get; set; } = EMode.Place;
		public CoordSystem	PickPos		{ get; set; } = CoordSystem.World;
		public CoordSystem	DropPos		{ get; set; } = CoordSystem.World;
		public CoordSystem	GripperCS	{ get; set; } = CoordSystem.World;
		/// <summary>Its panel is open (the sheets are drawn highlighted)</summary>
		public bool			IsSelected	{ get; set; }
	}
}
