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

		/// <summary>The range grown by d at both ends (shrunk for d &lt; 0)</summary>
		public static DRange InflatedL(this DRange r, double d) => new(r.Min - d, r.Max + d);

		public static void Deconstruct(this DRange r, out double min, out double max) => (min, max) = (r.Min, r.Max);

		/// <summary>The indices of the array (0 to Length - 1)</summary>
		public static IEnumerable<int> Indices<T>(this T[] items) => Enumerable.Range(0, items.Length);

		/// <summary>foreach (int i in n): 0 to n - 1</summary>
		public static IEnumerator<int> GetEnumerator(this int n) => Enumerable.Range(0, Math.Max(n, 0)).GetEnumerator();

		extension(Point3)
		{
			/// <summary>A point moved by another point taken as a vector from the origin</summary>
			public static Point3 operator +(Point3 a, Point3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
			public static Point3 operator +(Point3 a, Vector3f v) => new(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
		}

		extension(Bound3)
		{
			/// <summary>The box moved by v</summary>
			public static Bound3 operator +(Bound3 b, Vector3 v)
				=> b.IsEmpty ? b : new Bound3(b.XMin + v.X, b.YMin + v.Y, b.ZMin + v.Z, b.XMax + v.X, b.YMax + v.Y, b.ZMax + v.Z);
		}
	}
}
