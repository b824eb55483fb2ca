namespace Flux
{
	/// <summary>The bending scene: the mounted tools of the simulated op's setup as boxes (punches above the sheet, dies
	/// below) and the part's cross-section through the bend being made, posed at the frame (each flange turned by the
	/// angles of the parallel bends made so far), drawn at both ends of the part along the table.</summary>
	public class BendTechVM : VModel
	{
		public BendTechVM(BendTech tech) : base(tech) => mTech = tech;

		/// <summary>Where the ram (the punches' beam) is over the dies at the frame shown (mm)</summary>
		public double RamPosition => mTech.PoseAt(mTech.Frame).Opening;

		protected override void OnShow() => mTech.PWatch(OnTechPropChanged);
		protected override void OnHide() => mTech.PUnwatch(OnTechPropChanged);

		public override void Draw()
		{
			var op = mTech.SimOp;
			if (op == null) return;
			var pose = mTech.PoseAt(mTech.Frame);
			foreach (var m in op.Setup?.Mounts ?? [])
			{
				var (x0, x1) = m.XSpan;
				double w = m.Tool is BPunch p && p.Width > 0 ? p.Width : m.Tool is BDie d ? Math.Max(d.VWidth * 2, 20) : 20;
				Lux.Color = m.IsUpper ? Color32.Gray(160) : Color32.Gray(96);
				Lux.DrawBox(m.IsUpper ? new Bound3(x0, -w / 2, pose.Opening, x1, w / 2, pose.Opening + m.Tool.Height)
									  : new Bound3(x0, -w / 2, -m.Tool.Height, x1, w / 2, 0));
			}
			var section = Section(op, pose.Angles);
			var xs = mTech.OutlinePts.Select(a => op.MappingX + op.ToTableX(a)).DefaultIfEmpty(0).ToList();
			Lux.Color = Color32.Blue;
			foreach (var x in new[] { xs.Min(), xs.Max() })
				Lux.Draw(EDraw.LineStrip, section.Select(a => new Point3(x, a.X, a.Y)));
		}

		/// <summary>The cross-section (across, up) through op's bend line at the die centre: from the line outwards on
		/// each side to the part's edge, turning at each parallel bend by its posed angle (op's own half to each side)</summary>
		public List<Point2> Section(BendOp op, double[] angles)
		{
			var n = new Vector2(-op.Dir.Y, op.Dir.X);
			var o = op.Lines[0].Pts[0];
			var across = mTech.OutlinePts.Select(p => (p - o).Dot(n)).DefaultIfEmpty(0).ToList();
			var bends = mTech.Ops.Select((a, i) => (S: (a.Lines[0].Pts[0] - o).Dot(n), A: angles.ElementAtOrDefault(i), Op: a))
								 .Where(a => a.Op != op && Math.Abs(a.Op.Dir.Dot(op.Dir)) > 0.999).ToList();
			double half = angles.ElementAtOrDefault(mTech.Ops.IndexOf(op)) / 2;
			List<Point2> Chain(int side)
			{
				var pts = new List<Point2> { new(0, 0) };
				double heading = half, s0 = 0;
				foreach (var b in bends.Where(a => a.S * side > 1e-6).OrderBy(a => Math.Abs(a.S)).Append((S: side > 0 ? across.Max() : across.Min(), A: 0.0, Op: null)))
				{
					double len = Math.Abs(b.S - s0);
					var last = pts[^1];
					pts.Add(new(last.X + side * len * Math.Cos(heading), last.Y + len * Math.Sin(heading)));
					heading += b.A;
					s0 = b.S;
				}
				return pts;
			}
			var left = Chain(-1);
			left.Reverse();
			return [.. left, .. Chain(1).Skip(1)];
		}

		void OnTechPropChanged(object sender, EProp prop)
		{
			if (prop is EProp.SimFrame or EProp.SimRebuild or EProp.Validate) Redraw();
		}

		readonly BendTech mTech;
	}
}
