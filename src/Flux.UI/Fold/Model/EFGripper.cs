namespace Flux
{
	/// <summary>The kinds of gripper of a panel bender (tool files "GRP-&lt;kind&gt;.tdata")</summary>
	public enum EFGripper { Standard, Narrow, Wide, Magnet, Vacuum, Rubber }
}
