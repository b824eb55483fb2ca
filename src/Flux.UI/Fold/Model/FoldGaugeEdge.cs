namespace Flux
{
	/// <summary>The edge of the part's base that meets a row of gauges: the part turned by theta on the table, its
	/// outline's front (y max) or back (y min) line, as an x span (machine coordinates, the part centred on x = 0).
	/// Gauges are placed in pairs symmetrically inset from the edge's ends; the n-th placement is inset by
	/// MinInset + n * Step.</summary>
	internal class FoldGaugeEdge
	{
		public const double MinInset = 25, Step = 50, MinSpread = 25;

		public FoldGaugeEdge(FoldTech tech, double theta, bool back)
		{
			Theta = theta;
			var shape = tech.Model?.Baseplane?.TrueShape.FirstOrDefault();
			var pts = shape == null ? [] : shape.Nodes.ToList();
			if (pts.Count == 0) { Span = new DRange(0, 0); return; }
			var bnd = new Bound2(pts);
			var c = new Point2((bnd.XMin + bnd.XMax) / 2, (bnd.YMin + bnd.YMax) / 2);
			var turned = pts.Select(p => { var v = (p - c).Rotated(theta); return new Point2(v.X, v.Y); }).ToList();
			double y = back ? turned.Min(a => a.Y) : turned.Max(a => a.Y);
			var on = turned.Where(a => Math.Abs(a.Y - y) < 0.5).ToList();
			Span = on.Count >= 2 ? new DRange(on.Min(a => a.X), on.Max(a => a.X)) : new DRange(on[0].X, on[0].X);
			Whole = new DRange(turned.Min(a => a.X), turned.Max(a => a.X));
			Straight = Span.Length >= MinSpread + 2 * MinInset;
		}

		public double Theta { get; }

		/// <summary>The straight stretch of the edge the gauges touch</summary>
		public DRange Span { get; }

		/// <summary>The part's whole width on the table</summary>
		public DRange Whole { get; }

		/// <summary>The edge is long enough for a pair of gauges (else they touch the part's corners)</summary>
		public bool Straight { get; }

		/// <summary>The n-th placement of the gauges (left, right x); false when there is none</summary>
		public bool Place(int n, out double left, out double right)
		{
			if (!Straight)
			{
				(left, right) = (Whole.Min, Whole.Max);
				return n == 0;
			}
			double inset = MinInset + n * Step;
			(left, right) = (Span.Min + inset, Span.Max - inset);
			return right - left >= MinSpread;
		}
	}
}
