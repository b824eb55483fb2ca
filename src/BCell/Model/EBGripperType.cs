namespace Flux
{
	/// <summary>The kind of gripper asked of the gripper-design service: one it designs (Auto) or the settings of a
	/// flexible gripper the cell has (swinging arms S, sliding arms M)</summary>
	public enum EBGripperType { Auto, MultiGripperS, MultiGripperM }
}
