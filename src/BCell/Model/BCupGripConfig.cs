namespace Flux
{
	/// <summary>A vacuum gripper setting: each cup on or off and its cup type (by index into BSuctionCup.All).</summary>
	public class BCupGripConfig : BGripConfig
	{
		public BCupGripConfig(string name, bool[] cupState, int[] cupType) : base(name)
		{
			CupState = cupState;
			CupType = cupType;
		}

		public bool[]	CupState	{ get; }
		public int[]	CupType		{ get; }

		public BCupGripConfig WithCupState(bool[] state) => new(Name, state, CupType);
		public BCupGripConfig WithCupTypes(int[] types) => new(Name, CupState, types);
	}
}
