namespace Flux
{
	/// <summary>The phases of a stage of the bending simulation, in the order they play. A bend plays BGMotion (the
	/// backgauge moves), ThickSideIn (the sheet is laid in against the gauge), Bend (the ram comes down to the angle
	/// plus springback), Release (the ram opens, the sheet springs back). The robot cell's stages use the others.</summary>
	public enum EBPhase
	{
		None, Unknown,
		Begin, Restore, Stock, Pick, Pickup, PkpClosing, PkpFinish, LiftAbort, Opened_to_ShiftVector_presentation,
		Pre, BStart, BGMotion, ThickSideIn, Q, Q401, Q420, TU_TOOL, Bend, OpBary, OpStartRotate, Release, OpReturn, R1,
		Indent_begun, Regrip, Regrip_Assembly_IN, Flip, Rotate3, ClosedC, Opened, RgpRating, StationLeaveReady,
		ClampLeaveReady, PickupLeaveReady, OnDock, DepositToPick, Moved_Shelf_into_Simulated_Position, BFloorComponentGlob,
		End,
		Custom, Custom1 = Custom, Custom20 = Custom + 19, CustomN = Custom20,
	}

	/// <summary>The checks of a bend (one bit each). The bits of BCellGlob's error mask are errors; the others are
	/// warnings or states.</summary>
	[Flags]
	public enum EBStatus : ulong
	{
		None			= 0,
		NoPunch			= 1ul << 0,		// no punch mounted over the bend
		NoDie			= 1ul << 1,		// no die mounted under the bend
		PunchSpan		= 1ul << 2,		// the punches do not cover the bend's spans
		DieSpan			= 1ul << 3,		// the dies do not cover the bend's spans
		Sequence		= 1ul << 4,		// the order breaks a sequencing rule
		Force			= 1ul << 5,		// over the machine's or the tools' force
		BGUnreachable	= 1ul << 6,		// the backgauge cannot reach the gauge position
		FlangeShort		= 1ul << 7,		// the flange does not bridge the die's V
		NoSetup			= 1ul << 8,		// no setup assigned
		Table			= 1ul << 9,		// the bend is longer than the table
		DFE				= 1ul << 10,	// warning: a hole or edge is close to the bend (deformation)
		DieProtection	= 1ul << 11,	// the mute (speed change) point is below the sheet
		NoGauge			= 1ul << 12,	// no edge to gauge against
		Warnings		= DFE | BGShort | ForceMargin,
		BGShort			= 1ul << 14,	// warning: gauged on a short edge
		ForceMargin		= 1ul << 21,	// warning: over 90% of the allowed force
		Computing		= 1ul << 63,	// a state: being computed
		AllLive			= ~Computing,	// every check (to be redone)
	}

	/// <summary>What of a bend must be recomputed after an edit.</summary>
	[Flags]
	public enum EBDirty
	{
		None = 0, Op = 1, Flatten = 2, Mapping = 4, BendAid = 8, TransitionSpeeds = 16, Animate = 32, PickupPose = 64, BndGrp = 128,
	}

	/// <summary>How a bend is made.</summary>
	public enum EBendKind
	{
		Bend, Normal = Bend, Coin, Flat, ZBend, DoubleSheet, Cyl, CylCageless, Counter, CounterMin,
	}
}
