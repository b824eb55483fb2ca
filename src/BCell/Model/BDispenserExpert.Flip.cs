namespace Flux
{
	/// <summary>Swivelling the jaw on the blank.</summary>
	public partial class BDispenserExpert
	{
		/// <summary>Swivels the jaw half a turn about its tip's Z (it takes the edge from the other side)</summary>
		public void FlipJaw(IGripSource src)
		{
			if (src == null) return;
			src.GripperHoldXfm = Matrix3.Rotation(EAxis.Z, Math.PI) * src.GripperHoldXfm;
			(src as BCStage)?.Dirty();
		}
	}
}
