namespace Flux
{
	/// <summary>The phases of the steps of a fold stage: loading and centring, the fold itself (jaw, blade), the
	/// rotations and the unloading. A stage's steps are found by their phase.</summary>
	public enum EFPhase
	{
		None,
		// loading and centring
		Placement, PreCentering, GuideCentered, EdgeController, RearHold, Grip, Measure,
		// a fold
		Assemble, GripperDescend, Ramp, Closed, StartZBWEngage, PreBend, Bending, OpenBend, StartZBWRelease, Release, WaitRetract,
		// turning the part
		Rotate,
		// unloading
		UnloadA, UnloadRotate, UnloadHorizontal, UnloadBlank, UnloadComplete,
	}
}
