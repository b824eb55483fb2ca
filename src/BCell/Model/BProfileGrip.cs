namespace Flux
{
	/// <summary>A vacuum gripper for profiles: its cups sit in a fixed bar along the profile and are not edited one by
	/// one.</summary>
	public class BProfileGrip(string name, Vector3 size, IEnumerable<BCupGrip.CupPos> cups) : BCupGrip(name, size, cups)
	{
	}
}
