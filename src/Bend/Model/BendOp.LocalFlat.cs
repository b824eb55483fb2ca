namespace Flux
{
	public partial class BendOp
	{
		/// <summary>The flat as it lies for this bend (X along the table, Y from the bend line toward the backgauge):
		/// Shape holds its outlines (Kind 0), this bend's lines (1) and the other bend lines (3)</summary>
		public sealed record LocalFlatView(List<Pline> Shape, List<int> Kind);

		public LocalFlatView LocalFlat
		{
			get
			{
				var o = Lines[0].Pts[0];
				var normal = new Vector2(-Dir.Y, Dir.X) * GaugeSide;
				Point2 map(Point2 p) => new(ToTableX(p), (p - o).Dot(normal));
				var shape = new List<Pline>();
				var kind = new List<int>();
				foreach (var e in Tech.Dwg?.E2PlinesStd ?? [])
				{	shape.Add(new Pline(e.Pline.Nodes.Select(map)));
					kind.Add(0);
				}
				foreach (var op in Tech.Ops)
					foreach (var l in op.Lines)
					{	shape.Add(new Pline(l.Pts.Select(map)));
						kind.Add(op == this ? 1 : 3);
					}
				return new(shape, kind);
			}
		}

		/// <summary>What of the part lies behind the bend line (toward the backgauge) over each span: from the line to the
		/// gauged edge (X along the table, Y the depth)</summary>
		public IEnumerable<Bound2> Y0Shadow
		{
			get
			{
				double depth = GaugeDepth(GaugeSide);
				if (!(depth < 99999)) depth = 0;
				return XSpans.Select(s => new Bound2(s.Min, 0, s.Max, depth)).ToList();
			}
		}
	}
}
