namespace Flux
{
	/// <summary>Places the backgauge fingers of a bend: against the part's edge on a side of the bend line (the op's
	/// GaugeSides: its windward side first, the other first when the sheet is turned round), on a finger surface, and with
	/// each further AutoPlace() the next such choice. Also the points and edges a dragged finger snaps to.</summary>
	public sealed class BGPlacer(BendTech tech, bool bRover)
	{
		/// <summary>The bend placed for</summary>
		public BendOp	Op					{ get; set; }
		/// <summary>Fingers may come nearer the die than its safety depth</summary>
		public bool		IgnoreDieSafetyY	{ get; set; }
		/// <summary>The fingers may stand at the span's ends, not only at its quarters</summary>
		public bool		AllowQuadrant		{ get; set; }
		/// <summary>Edges out of the fingers' reach count too</summary>
		public bool		AllSharpSites		{ get; set; }
		/// <summary>Edges are taken with every other bend made (not only those made before)</summary>
		public bool		ConsiderAllFlexEdges { get; set; }

		List<(int Side, int Surf, bool Ends)> mAlts = [];
		int mNext;

		/// <summary>The gauge depth on a side, with the bends before (or all others) made, at xs along the table (null: FingerXs)</summary>
		double Depth(int side, double[] xs = null) => Op.GaugeDepth(side, ConsiderAllFlexEdges ? tech.Ops.Where(a => a != Op && !a.IsSkipped) : null, xs);

		/// <summary>Places op's fingers by the first choice that fits (false: none does, the fingers are left)</summary>
		public bool AutoPlace(BendOp op)
		{
			Op = op;
			var sides = op.GaugeSides.Where(s => Depth(s) < 99999).ToList();
			int surfaces = tech.BGSurfaces.Select(a => a.Length).DefaultIfEmpty(0).Min();
			mAlts = [.. from ends in AllowQuadrant ? new[] { false, true } : [false]
						from side in sides
						from surf in Enumerable.Range(0, surfaces)
						select (side, surf, ends)];
			mNext = 0;
			return AutoPlace();
		}

		/// <summary>Places the fingers by the next choice that fits (false when there is none left)</summary>
		public bool AutoPlace()
		{
			while (Op != null && mNext < mAlts.Count)
			{
				var (side, surf, ends) = mAlts[mNext++];
				var vecs = Places(side, surf, ends);
				if (vecs != null)
				{	Op.PlaceGauges(side, vecs, surf);
					Op.BGAdjusted = false;
					return true;
				}
			}
			return false;
		}

		/// <summary>Puts finger nbg (keeping its place along the table) against surface nsurf at the edge on the bend's
		/// gauge side; false if it cannot reach there</summary>
		public bool AutoPlaceOne(BendOp op, int nbg, int nsurf)
		{
			Op = op;
			if (nbg >= op.Gauges.Length || nbg >= tech.BGSurfaces.Length || nsurf < 0 || nsurf >= tech.BGSurfaces[nbg].Length) return false;
			var v = tech.BGSurfaces[nbg][nsurf].PlaceFor(new Point3(op.Gauges[nbg].Vec.X, Depth(op.GaugeSide, [op.Gauges[nbg].Vec.X]), 0));
			if (!Fits(nbg, v)) return false;
			op.Gauges[nbg].Set(v, nsurf);
			return true;
		}

		/// <summary>The fingers' places for a side and surface: at the quarters of the bend's span on the part (at its ends with ends,
		/// in the middle for one finger; where they are with bRover (the fingers rove in depth only)), or null if one cannot reach</summary>
		List<Vector3> Places(int side, int surf, bool ends)
		{
			var (a0, a1) = Op.XFullSpan;
			int n = tech.BMachine?.BGCount ?? 2;
			double[] rs = bRover && Op.Gauges.Length == n ? [.. Op.Gauges.Select(g => g.Vec.X)]
						: n >= 2 && ends ? [a0, a1] : Op.FingerXs(n, side);
			double depth = Depth(side, bRover && Op.Gauges.Length == n ? rs : null);
			var vecs = rs.Select((r, i) => tech.BGSurfaces[i][surf].PlaceFor(new Point3(r, depth, 0))).ToList();
			return vecs.Select((v, i) => Fits(i, v)).All(a => a) ? vecs : null;
		}

		bool Fits(int nbg, Vector3 v)
			=> Op.GetBGStrokeV(nbg).Contains((Point3)v) && (IgnoreDieSafetyY || v.Y >= BendCrasher.DieSafetyY(Op));

		/// <summary>Where finger nbg snaps while dragged: its place against each surface at the edges on both sides</summary>
		public IEnumerable<Point3> GetClampPoints(int nbg)
		{
			if (Op == null || nbg >= Op.Gauges.Length || nbg >= tech.BGSurfaces.Length) yield break;
			foreach (int side in new[] { 1, -1 })
			{
				double depth = Depth(side, [Op.Gauges[nbg].Vec.X]);
				if (depth >= 99999) continue;
				foreach (var s in tech.BGSurfaces[nbg])
					yield return Op.MappingPt + s.PlaceFor(new Point3(Op.Gauges[nbg].Vec.X, depth, 0));
			}
		}

		/// <summary>The sheet's edges at the gauge depths on both sides, along the bend's span at half the sheet's
		/// thickness over the die (two points an edge)</summary>
		public Point3[] SnapLines
		{
			get
			{
				if (Op == null) return [];
				var (a0, a1) = Op.XFullSpan;
				double z = Op.MappingPt.Z + Op.Thickness / 2;
				return [.. new[] { 1, -1 }.Select(s => Depth(s)).Where(d => d < 99999 && (AllSharpSites || d <= (tech.BMachine?.BGXMax ?? d)))
							.SelectMany(d => new[] { new Point3(Op.MappingX + a0, d, z), new Point3(Op.MappingX + a1, d, z) })];
			}
		}

		/// <summary>For checking: a drawing per side of the bend line in the flat with the edge the fingers gauge against
		/// (the line at the gauge depth, parallel to the bend line)</summary>
		public IEnumerable<Drawing2> GetDebugEdgeLevels()
		{
			if (Op == null) yield break;
			var l = Op.Lines[0];
			var normal = new Vector2(-Op.Dir.Y, Op.Dir.X);
			foreach (int side in new[] { 1, -1 })
			{
				double depth = Depth(side);
				if (depth >= 99999 || !AllSharpSites && depth > (tech.BMachine?.BGXMax ?? depth)) continue;
				var dwg = new Drawing2();
				dwg.Add(Pline.MakeLine(l.Pts[0], l.Pts[^1]));
				dwg.Add(Pline.MakeLine(l.Pts[0] + normal * (side * depth), l.Pts[^1] + normal * (side * depth)));
				yield return dwg;
			}
		}
	}
}
