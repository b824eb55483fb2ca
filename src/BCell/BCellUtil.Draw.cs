namespace Flux
{
	/// <summary>Drawing the shift between two frames of the cell.</summary>
	public static partial class BCellUtil
	{
		/// <summary>Draws the X and Y axes of both frames (size mm long) and an arrow from the first frame's origin
		/// to the second's</summary>
		public static void DrawShiftVector(CoordSystem from, CoordSystem to, double size = 50)
		{
			foreach (var cs in new[] { from, to })
				Lux.Draw(EDraw.IsoLines, cs.Org, cs.Org + cs.VecX * size, cs.Org + cs.VecY * size);
			if (from.Org.DistTo(to.Org) > 1e-6)
				Lux.Draw(EDraw.Arrow, from.Org, to.Org);
		}
	}
}
