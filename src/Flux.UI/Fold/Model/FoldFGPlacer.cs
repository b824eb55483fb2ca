namespace Flux
{
	/// <summary>Places the front gauges the part is pushed against at loading (machines with front gauges): at a turn
	/// of the part, against its front edge. See FoldGaugeEdge for the placements.</summary>
	public class FoldFGPlacer(FoldTech tech)
	{
		/// <summary>The turns the part may be gauged at: each side's turn</summary>
		public IEnumerable<double> GetThetas() => tech.UnskippedSections.Select(a => a.Centering.Theta).Distinct();

		/// <summary>Places the front gauges with the part turned by theta, by the n-th placement (the first again
		/// when there is no n-th)</summary>
		public void Apply(double theta, int n = 0)
		{
			var edge = new FoldGaugeEdge(tech, theta, false);
			if (!edge.Place(n, out double l, out double r))
				edge.Place(0, out l, out r);
			var load = tech.Loading;
			load.FrontGauge = new FoldGaugePos(load, theta, new Point2(l, 0), new Point2(r, 0), edge.Straight);
			tech.Centering.GaugingTheta = theta;
		}
	}
}
