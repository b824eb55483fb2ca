namespace Flux
{
	public partial class BCDeposit
	{
		/// <summary>The separator sheets laid between the stack's layers (null: none)</summary>
		public BSeparatorInfo SeparatorInfo { get => mSeparatorInfo; set { mSeparatorInfo = value; Dirty(); } }
		BSeparatorInfo mSeparatorInfo;
	}
}
