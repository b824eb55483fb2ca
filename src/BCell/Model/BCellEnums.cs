namespace Flux
{
	/// <summary>The checks of a robot cell stage (one bit each), beside the bend checks of EBStatus. The bits of
	/// BCellGlob's error mask (0x4FE5EC4FFFFFBF) are errors, the others warnings.</summary>
	[Flags]
	public enum EBCStatus : ulong
	{
		None			= 0,
		Unreachable		= 1ul << 0,		// the robot cannot reach a pose of the stage
		Overtravel		= 1ul << 1,		// an axis passes its limit
		NoGripper		= 1ul << 2,		// no gripper in the cell
		NoGrip			= 1ul << 3,		// the gripper finds no hold on the part
		GripperPart		= 1ul << 4,		// the gripper overhangs the part or collides with its flanges
		Payload			= 1ul << 5,		// the part is heavier than the gripper's cups hold
		NearLimit		= 1ul << 6,		// warning: an axis comes within 5° (50 mm) of its limit
		NoPallet		= 1ul << 7,		// no pallet or dispenser to pick from
		NoDeposit		= 1ul << 8,		// no pallet to deposit on
		StackTooHigh	= 1ul << 9,		// the deposit stack passes its pallet's height
		DepositOff		= 1ul << 10,	// a deposited part overhangs its pallet
		NoRegripStn		= 1ul << 11,	// a regrip is needed but the cell has no regrip station
		RegripStroke	= 1ul << 12,	// the regrip station cannot reach the gripping position
		RobotStroke		= 1ul << 13,	// the rail cannot reach the stage's sled position
		Collision		= 1ul << 14,	// the robot or the part hits a component
		GripperFlange	= 1ul << 15,	// the gripper collides with a flange during the bend
		Camera			= 1ul << 16,	// the camera cannot see the blank
		Waypoint		= 1ul << 17,	// a waypoint cannot be reached
		Separator		= 1ul << 18,	// no separator sheet to lay between layers
		Dispenser		= 1ul << 19,	// the dispenser cannot present the blank
		LightBox		= 1ul << 20,	// the blank is larger than the light box's aperture
		IKBroken		= 1ul << 21,	// no solution of the robot's kinematics
		GripSide		= 1ul << 22,	// the gripper holds the part on its bent side
		FlipGrip		= 1ul << 23,	// the part must be flipped but no regrip allows it
		Sled			= 1ul << 24,	// the robot's sled is off its rail
		Conveyor		= 1ul << 25,	// the pallet is not on a conveyor lane
		Storage			= 1ul << 26,	// the storage has no free place
		Config			= 1ul << 27,	// the saved cell configuration does not fit the machine
		Slow			= 1ul << 28,	// warning: the part is moved at reduced speed
		Cups			= 1ul << 29,	// warning: some cups are off the part
		Weight			= 1ul << 30,	// the part is over the robot's payload
		Inclined		= 1ul << 31,	// warning: inclined stack
		ShiftWarn		= 1ul << 32,	// warning: the part is shifted to avoid a collision
		DropHeight		= 1ul << 33,	// warning: the part is dropped from height
		Leaky			= 1ul << 34,	// cups are over holes of the part
		Balance			= 1ul << 35,	// the part's centre of gravity is far from the grip
		Gentle			= 1ul << 36,	// warning: gentle drop used
		Orientation		= 1ul << 37,	// the part cannot be deposited in the wanted orientation
		Basket			= 1ul << 38,	// the part does not fit the basket
		Weave			= 1ul << 39,	// the weave pattern does not fit the pallet
		Alternating		= 1ul << 40,	// the alternating stack does not fit the pallet
		Manual			= 1ul << 41,	// warning: deposited by hand
		Pile			= 1ul << 42,	// the piles overlap
		Heading			= 1ul << 43,	// warning: the part is turned to fit
		Pitch			= 1ul << 44,	// warning: the pitch is reduced for a gentle drop
		JawOpen			= 1ul << 45,	// the jaw gripper cannot open enough
		JawNeck			= 1ul << 46,	// the jaw gripper's neck collides
		JawClamp		= 1ul << 47,	// the jaw gripper collides with the clamp
		DispenseFlip	= 1ul << 48,	// the dispensed blank cannot be flipped
		LightTable		= 1ul << 49,	// the blank cannot be placed on the light table
		Image			= 1ul << 50,	// no camera image of the blank
		Recog			= 1ul << 51,	// the blank is not recognized in the image
		Waiting			= 1ul << 52,	// warning: the robot waits
		Trim			= 1ul << 53,	// warning: the path was trimmed
		Regrip			= 1ul << 54,	// a regrip lost the part
		Errors			= 0x4FE5EC4FFFFFBFul,
	}

	/// <summary>How the robot moves to a waypoint from the one before: the tip on a straight line, each axis evenly,
	/// or each axis evenly with the wrist mirrored to the elbow's other side.</summary>
	public enum EKinematic { Linear, Joint, Mirror }

	/// <summary>What a stage must recompute after an input of it changed.</summary>
	[Flags]
	public enum EBInput { None = 0, Waypoint = 1, Trim = 2, StagesDirty = 4, Gripper = 8, Placement = 16, All = 31, LowerPunchHeight = 32 }
}
