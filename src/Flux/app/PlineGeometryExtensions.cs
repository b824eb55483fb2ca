using System.Windows.Media;

namespace Flux
{
	/// <summary>WPF geometry of several plines at once (a tool's profile with its holes).</summary>
	public static class PlineGeometryExtensions
	{
		/// <summary>The plines as one frozen geometry, filled by the rule given</summary>
		public static Geometry ToGeometry(this IEnumerable<Pline> plines, FillRule rule)
		{
			var g = new GeometryGroup { FillRule = rule };
			foreach (var p in plines) g.Children.Add(p.ToGeometry());
			g.Freeze();
			return g;
		}
	}
}
