namespace Flux
{
	/// <summary>Something the gripper holds the part for (a pickup, a regrip, a bend): where the gripper sits on the
	/// part (GripperHoldXfm: the gripper's tip frame in the flat part's frame), the cup configuration used and the
	/// face of the part gripped (+1 top, -1 bottom).</summary>
	public interface IGripSource
	{
		Matrix3			GripperHoldXfm	{ get; set; }
		BGripConfig		GripConfig		{ get; set; }
		int				GripperPlane	{ get; set; }
		/// <summary>Turns the hold so the gripper's Z points into the gripped face</summary>
		void NormalizeGripPlane();
	}
}
