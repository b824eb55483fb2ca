namespace Flux
{
	/// <summary>One mounted tool of a setup, a child of the bending scene (BendTechVM): a box over its span along the
	/// table (a punch hanging from the ram, a die standing on the beam), the picked piece (Segment) highlighted, and
	/// while a drag is held back by a blocked zone, a shadow outline where the drag would have put it (DXShadow).</summary>
	public class BendMountVM : VModel
	{
		public BendMountVM(BendMount mount) : base(mount) => mMount = mount;

		public BendMount Mount => mMount;

		/// <summary>The piece picked (index in the mount's Pieces, -1: none)</summary>
		public int Segment { get => mSegment; set { if (mSegment != value) { mSegment = value; Redraw(); } } }

		/// <summary>How far (mm along the table) the drag wanted the mount beyond where it stays</summary>
		public double DXShadow { get => mDXShadow; set { if (mDXShadow != value) { mDXShadow = value; Redraw(); } } }

		/// <summary>The span along the table of piece n (the pieces lie left to right from the mount's left end)</summary>
		public DRange GetSegBounds(int n)
		{
			var pieces = mMount.Pieces;
			if (n < 0 || n >= pieces.Count) return DRange.Empty;
			double x = mMount.XSpan.Min + pieces.Take(n).Sum(a => a.Length);
			return new DRange(x, x + pieces[n].Length);
		}

		public override void Draw()
		{
			var tech = mMount.Setup?.Owner;
			var op = tech?.SimOp;
			double opening = op == null ? 0 : op.DieHeight + tech.PoseAt(tech.Frame).Opening + op.PunchHeight;
			var span = mMount.XSpan;
			Lux.Color = mMount.IsUpper ? Color32.Gray(160) : Color32.Gray(96);
			Lux.DrawBox(Box(span, opening));
			if (mSegment >= 0 && GetSegBounds(mSegment) is { IsEmpty: false } seg)
			{
				Lux.Color = Color32.Orange;
				Lux.DrawBox(Box(seg, opening));
			}
			if (mDXShadow != 0)
			{
				var b = Box(span.Translated(mDXShadow), opening);
				Lux.Color = Color32.DarkRed;
				Lux.Draw(EDraw.LineStrip, new Point3[] { new(b.XMin, 0, b.ZMin), new(b.XMax, 0, b.ZMin), new(b.XMax, 0, b.ZMax), new(b.XMin, 0, b.ZMax), new(b.XMin, 0, b.ZMin) });
			}
		}

		/// <summary>The sensor disks of the mount's pair, picked to open their panel (none without a pair)</summary>
		public override VModel GetChildVM(int n) => n == 0 && mMount.SensorPair != null ? mDisks ??= new DisksVM(new SensorDiskProxy(mMount)) : null;
		VModel mDisks;

		/// <summary>The two disks of a punch's sensor pair: at the middle of its span, Spacing / 2 either side of its tip
		/// line, standing on the sheet (on the die's top)</summary>
		sealed class DisksVM(SensorDiskProxy proxy) : VModel(proxy)
		{
			public override void Draw()
			{
				if (proxy.Mount.SensorPair is not { } sp) return;
				double x = proxy.Mount.XSpan.Mid, r = BSensorPair.DiskDiameter / 2, z = proxy.Mount.Setup?.Owner?.SimOp?.DieHeight ?? 0;
				Lux.Color = Color32.Orange;
				foreach (double y in new[] { -sp.Spacing / 2, sp.Spacing / 2 })
					Lux.DrawBox(new Bound3(x - r, y - 2, z, x + r, y + 2, z + 2 * r));
			}
		}

		/// <summary>The tool's box over a span: its width across the table (the punch's, twice the die's V), its height
		/// under the ram (at ram) or over the beam</summary>
		Bound3 Box(DRange span, double ram)
		{
			var t = mMount.Tool;
			double w = t is BPunch p && p.Width > 0 ? p.Width : t is BDie d ? Math.Max(d.VWidth * 2, 20) : 20;
			return mMount.IsUpper ? new Bound3(span.Min, -w / 2, ram - t.Height, span.Max, w / 2, ram)
								  : new Bound3(span.Min, -w / 2, 0, span.Max, w / 2, t.Height);
		}

		readonly BendMount mMount;
		int mSegment = -1;
		double mDXShadow;
	}
}
