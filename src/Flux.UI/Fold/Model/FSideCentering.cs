namespace Flux
{
	/// <summary>The centring of a side: besides the turn that brings it to the blade, the shift of the rotation
	/// centre from the part's centre (in the side's axes), an intermediate centre for a half turn made in two, and
	/// the rotor's speed.</summary>
	public class FSideCentering : FPartCentering
	{
		internal FSideCentering(FoldSection section) : base(section) { }

		/// <summary>Where the part is turned about for this side, relative to its centre (mm)</summary>
		public Vector2 CenterShift { get; set; }

		/// <summary>The centre the part stops at half way, when the side uses one (FoldSection.UseInterCenter)</summary>
		public Vector2 InterCenter { get; set; }

		/// <summary>The rotor's speed for the turn to this side (percent of its top speed, 1 to 100)</summary>
		public int Speed
		{
			get => mSpeed;
			set { mSpeed = Math.Clamp(value, 1, 100); mTech.Rotations.Where(a => a.To == mSection).ForEach(a => a.ResetSteps()); }
		}
		int mSpeed = 100;
	}
}
