namespace Flux
{
	/// <summary>A vacuum gripper setting: each cup on (1) or off (0) and its cup type (a name of BSuctionCup.All).</summary>
	public partial class BCupGripConfig : BGripConfig
	{
		public BCupGripConfig(string name, int[] cupState, string[] cupType) : base(name)
		{
			CupState = cupState;
			CupType = cupType;
		}

		public int[]	CupState	{ get; }
		public string[]	CupType		{ get; }

		public BCupGripConfig WithCupState(int[] state) => new(Name, state, CupType) { Gripper = Gripper };
		public BCupGripConfig WithCupTypes(string[] types) => new(Name, CupState, types) { Gripper = Gripper };
	}
}
