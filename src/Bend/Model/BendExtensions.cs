namespace Flux
{
	/// <summary>Small helpers the bending view uses: a list's item by a wrapping index, a box moved by a vector, mounts redrawn.</summary>
	public static class BendExtensions
	{
		/// <summary>The item at i wrapped into the list (−1 is the last)</summary>
		public static T Mod<T>(this IList<T> list, int i) => list.Count == 0 ? default : list[((i % list.Count) + list.Count) % list.Count];

		/// <summary>Redraws the mounts' setups</summary>
		public static void Redraw(this IEnumerable<BendMount> mounts)
		{
			foreach (var tech in mounts.Select(a => a.Setup?.Owner).Where(a => a != null).Distinct()) tech.Redraw();
		}

		extension(Bound3)
		{
			/// <summary>The box moved by v</summary>
			public static Bound3 operator +(Bound3 b, Vector3 v)
				=> b.IsEmpty ? b : new Bound3(b.XMin + v.X, b.YMin + v.Y, b.ZMin + v.Z, b.XMax + v.X, b.YMax + v.Y, b.ZMax + v.Z);
		}
	}
}
