namespace Flux
{
	/// <summary>The box of a flat outline placed in 3D.</summary>
	public static class PlineBound3
	{
		/// <summary>The box of the outline's nodes placed by the frame (the outline in its XY plane)</summary>
		public static Bound3 GetBound(this Pline pline, CoordSystem cs)
		{
			var m = Matrix3.To(cs);
			return new Bound3(pline.Nodes.Select(p => (Point3)p * m));
		}
	}
}
