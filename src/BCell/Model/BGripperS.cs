namespace Flux
{
	/// <summary>A flexible gripper with four swinging arms A-D, a cup at each arm's end: Args [1..4] turn each arm
	/// from its middle angle (45° + 90° n), Args [5..8] push its cup out along it (mm); [0] is unused.</summary>
	public class BGripperS(string name, Vector3 size, IEnumerable<BCupGrip.Cup> cups) : BFlexiGripper(name, size, cups)
	{
		public override double[] DefaultArgs => [0, 0, 0, 0, 0, 0, 0, 0, 0];
	}
}
