namespace Flux
{
	/// <summary>Pictures of cell items for the choice lists' tooltips.</summary>
	public static class BCellItemThumbnail
	{
		/// <summary>A line picture of the item's box (its 12 edges) seen from the viewpoint, width x height pixels, on
		/// bg (white if not given) in ink (black if not given)</summary>
		public static Figure RenderThumbnail(this BCellItem item, int width, int height, Viewpoint vp, Color32? bg = null, Color32? ink = null)
		{
			var s = item.Size;
			var c = new Point3[8];
			for (int i = 0; i < 8; i++) c[i] = new Point3((i & 1) * s.X, (i >> 1 & 1) * s.Y, (i >> 2) * s.Z);
			var (ax, ay) = vp.Axes;
			Point2 Project(Point3 p) => new(((Vector3)p).Dot(ax), ((Vector3)p).Dot(ay));
			var edges = new List<Pline>();
			for (int i = 0; i < 8; i++)
				foreach (int bit in new[] { 1, 2, 4 })
					if ((i & bit) == 0) edges.Add(new Pline([Project(c[i]), Project(c[i | bit])]));
			return Figure.Draw(edges, new NPoint2(width, height), bg ?? Color32.White, ink ?? Color32.Black);
		}
	}
}
