using System.Collections.Immutable;

namespace Flux
{
	/// <summary>The cell's camera: its field and the features found in the pictures.</summary>
	public partial class BCellTech
	{
		/// <summary>The camera's field of view</summary>
		public CameraField CameraField { get; set; } = new(240, 180);

		/// <summary>The features found in the pictures of every source (cleared when something they depend on moves:
		/// each source finds its own anew)</summary>
		public ImmutableList<BRecog> Recogs { get; set; } = [];

		/// <summary>The pickup has pictures taken by the camera</summary>
		public bool HasPickupImages => Pickup?.Images.Length > 0;
	}
}
