namespace Flux
{
	public partial class BendOp
	{
		/// <summary>Which V of a double-V die the bend uses (1 or 2; negative: the same V with the die shifted by the I axis;
		/// 0: a single V)</summary>
		public int VNumber { get => mVNumber; set { mVNumber = value; Validate(); } }
		int mVNumber;

		/// <summary>The bend's die sits in the second slot of its double-V holder</summary>
		public bool IsOnDVSlot2 { get => mDVSlot2; set { mDVSlot2 = value; Validate(); } }
		bool mDVSlot2;

		/// <summary>The punch and die mounts of the bend's station</summary>
		public IEnumerable<BendMount> AllMounts => PunchMounts.Concat(DieMounts);

		/// <summary>A flange is shorter than half the die's V: it would fall into the V (the die is too wide)</summary>
		public bool ErrFlangeTooNarrow => (State & EBStatus.FlangeShort) != 0;

		/// <summary>The force of the stroke is over what the punch, the die or the machine bears (the die is too narrow)</summary>
		public bool ErrPunchOverload => UsedPunch is { MaxLoad: > 0 } p && BendingForce > p.MaxLoad * BendLength / 1000;
		public bool ErrDieOverload => UsedDie is { MaxLoad: > 0 } d && BendingForce > d.MaxLoad * BendLength / 1000;
		public bool ErrMCOverload => Tech.BMachine is { } mc && BendingForce > mc.MaxForce;

		/// <summary>The bend pre-bends a hem (its post-bend flattens it)</summary>
		public bool IsHemPrebend => PrebendOf is { IsHem: true };
	}
}
