namespace Flux
{
	/// <summary>Something the gripper holds the part for (a pickup, a regrip, a bend): where the gripper sits on the
	/// part (GripperHoldXfm: the gripper's tip frame in the flat part's frame; its Z pointing down grips the top face),
	/// the cup configuration used and the plane of the part gripped.</summary>
	public interface IGripSource
	{
		Matrix3			GripperHoldXfm	{ get; set; }
		BGripConfig		GripConfig		{ get; set; }
		/// <summary>The plane (flat piece) of the part's model the gripper holds (null: not known yet)</summary>
		E3Plane			GripperPlane	{ get; set; }
		/// <summary>The gripped plane's handle frame in the flat part's frame (the hold is measured from it)</summary>
		Matrix3			HandleXfm		{ get; }
		/// <summary>After the hold moved with the robot at pose: sets it on its face's level and takes the plane it
		/// now stands on; true if the plane changed</summary>
		bool NormalizeGripPlane(BRobotPose pose);
	}
}
