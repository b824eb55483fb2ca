using System.Globalization;

namespace Flux
{
	/// <summary>Places the back gauges the part is pushed against: at loading (the part turned to the back gauging
	/// turn) or before a side that is re-centred (the side's turn). See FoldGaugeEdge for the placements.</summary>
	public class FoldBGPlacer(FoldTech tech)
	{
		/// <summary>Places the loading's back gauges by the n-th placement; false when there is none</summary>
		public bool Place(FLoadStage load, int n)
		{
			var edge = new FoldGaugeEdge(tech, load.BackGauge.Theta, true);
			if (!edge.Place(n, out double l, out double r)) return false;
			load.BackGauge = new FoldGaugePos(load, edge.Theta, new Point3(l, 0, 0), new Point3(r, 0, 0),
				edge.Straight ? FoldGaugePos.EKind.Normal : FoldGaugePos.EKind.Corner);
			return true;
		}

		/// <summary>Places the side's back gauges by the n-th placement (keepZ: the gauges stay at their height);
		/// false when there is none</summary>
		public bool Place(FoldSection section, int n, bool keepZ)
		{
			var edge = new FoldGaugeEdge(tech, section.Centering.Theta, true);
			if (!edge.Place(n, out double l, out double r)) return false;
			double z = keepZ && !section.BGLeft.IsNil ? section.BGLeft.Z : 0;
			section.SetBackGauges(new Point3(l, 0, z), new Point3(r, 0, z), !edge.Straight);
			return true;
		}

		/// <summary>Works out every placement of the side's back gauges (for Dump), the side folded with op</summary>
		public void Prepare(FoldSection section, FoldOp op)
		{
			mLines.Clear();
			var edge = new FoldGaugeEdge(tech, section.Centering.Theta, true);
			mLines.Add(string.Format(CultureInfo.InvariantCulture, "Side {0}, fold {1}: edge {2:0.#}..{3:0.#}{4}", section.Name,
				op.SeqNo + 1, edge.Span.Min, edge.Span.Max, edge.Straight ? "" : " (corners)"));
			for (int n = 0; edge.Place(n, out double l, out double r); n++)
				mLines.Add(string.Format(CultureInfo.InvariantCulture, "  {0}: {1:0.#}, {2:0.#}", n, l, r));
		}

		/// <summary>Writes what Prepare found to the log</summary>
		public void Dump() => mLines.ForEach(a => Log.OutL(a));

		readonly List<string> mLines = [];
	}
}
