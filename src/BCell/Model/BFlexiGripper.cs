namespace Flux
{
	/// <summary>A cup gripper whose arms are set per part: the settings of its component (BCComponent.Args) place the
	/// arms' cups.</summary>
	public abstract class BFlexiGripper(string name, Vector3 size, IEnumerable<BCupGrip.Cup> cups) : BCupGrip(name, size, cups)
	{
	}
}
