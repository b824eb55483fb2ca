namespace Flux
{
	/// <summary>A light box: the blank is laid on its glass and seen by the camera against the light through the
	/// Aperture (the lit window, in its own frame) to find its exact place before it is gripped.</summary>
	public class BLightBox : BCellItem
	{
		public BLightBox(string name, Vector3 size, Bound2 aperture) : base(name, size) => Aperture = aperture;

		public Bound2 Aperture { get; }

		/// <summary>Does a blank of this outline fit the aperture (either way round)?</summary>
		public bool Fits(Bound2 blank)
			=> blank.Width <= Aperture.Width && blank.Height <= Aperture.Height || blank.Height <= Aperture.Width && blank.Width <= Aperture.Height;

		public static List<BLightBox> All { get; } = [new("Light box 1500x1000", new(1700, 1200, 850), new(100, 100, 1600, 1100))];
	}
}
