namespace Flux
{
	/// <summary>Punches for flattening hems.</summary>
	public abstract partial class BTool
	{
		/// <summary>A punch made to flatten hems (of the catalogue's hemming flavour or group)</summary>
		public bool IsHemPunch => Kind == EKind.Punch && (SplFlavor == ESplFlavor.Hemming || Group.Replace("-", "") == nameof(API.EBToolShape.Hemming));
	}

	public sealed partial class BPunch
	{
		/// <summary>The lowest mute point (mm over the die top) flattening with this punch allows (the catalogue's value)</summary>
		public double MinHemMutePoint { get; set; } = 16;
	}
}
