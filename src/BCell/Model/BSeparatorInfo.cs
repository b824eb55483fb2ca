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
		/// <summary>(setting these poses the deposit's sheet steps anew)</summary>
		public EMode		Mode		{ get => mMode; set { mMode = value; Deposit.Dirty(); } }
		public CoordSystem	PickPos		{ get => mPick; set { mPick = value; Deposit.Dirty(); } }
		public CoordSystem	DropPos		{ get => mDrop; set { mDrop = value; Deposit.Dirty(); } }
		public CoordSystem	GripperCS	{ get => mGrip; set { mGrip = value; Deposit.Dirty(); } }
		EMode mMode = EMode.Place;
		CoordSystem mPick = CoordSystem.World, mDrop = CoordSystem.World, mGrip = CoordSystem.World;
		/// <summary>Its panel is open (the sheets are drawn highlighted)</summary>
		public bool			IsSelected	{ get; set; }
	}
}
