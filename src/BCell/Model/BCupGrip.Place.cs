namespace Flux
{
	/// <summary>Cups off the part for a bend's hold, and moving the gripper to where all its cups switched on hold.</summary>
	public partial class BCupGrip
	{
		/// <summary>The cups (true for each) that are on in src's configuration but lie off the part where src holds it
		/// for the op, and how many; show: lists them in the output window; upDown: the gripper reaches the part turned
		/// over (its frame flipped about X)</summary>
		public (bool[] Leaky, int Count) GetLeakyCups(BendOp op, IGripSource src, bool show, bool upDown)
		{
			var leaky = new bool[NCups];
			if (src == null || op?.Tech is not { } tech || BCellUtil.Outline(tech) is not { } outline)
				return (leaky, 0);
			var hold = src.GripperHoldXfm;
			if (upDown)
			{
				var cs = hold.ToCS();
				hold = Matrix3.To(new CoordSystem(cs.Org, cs.VecX, -cs.VecY));
			}
			var list = GetLeakyCups(hold, outline, BCellUtil.Holes(tech), src.GripConfig as BCupGripConfig).ToList();
			foreach (int i in list) leaky[i] = true;
			if (show)
				FX.Out(list.Count == 0 ? EOut.Info : EOut.Yellow,
					list.Count == 0 ? $"{Name}: all cups on the part" : $"{Name}: cups off the part: {string.Join(", ", list.Select(i => i + 1))}");
			return (leaky, list.Count);
		}

		/// <summary>The hold (gripper frame in the part's) nearest src's current one, keeping its turn, where every
		/// cup switched on lies on the part at least margin (mm) clear of its edges and holes: the cup centres must lie
		/// in the part's outline shrunk by the cup's radius plus margin (its no-fit region), searched on a grid (5 mm, coarser on large parts)
		/// outward from the current place; null when there is none</summary>
		public Matrix3 PlaceUsingNFP(BCellTech cell, IGripSource src, double margin)
		{
			if (src == null || cell?.Tech is not { } tech || BCellUtil.Outline(tech) is not { } outline)
				return null;
			var holes = BCellUtil.Holes(tech).ToList();
			var config = src.GripConfig as BCupGripConfig;
			var on = Enumerable.Range(0, NCups).Where(i => IsOn(i, config)).ToList();
			if (on.Count == 0) return null;
			var cs = src.GripperHoldXfm.ToCS();
			var b = outline.Bound;
			bool Fits(Vector3 shift)
			{
				var hold = Matrix3.To(cs.WithOrg(cs.Org + shift));
				foreach (int i in on)
				{
					double r = TypeOf(i, config).Diameter / 2 + margin;
					var c = (Point2)(Cups[i].Pos * hold);
					if (!outline.QContains(c) || outline.DistTo(c) < r) return false;
					if (holes.Any(h => h.QContains(c) || h.DistTo(c) < r)) return false;
				}
				return true;
			}
			double step = Math.Max(5, Math.Max(b.Width, b.Height) / 200);
			int nx = (int)Math.Ceiling(b.Width / step), ny = (int)Math.Ceiling(b.Height / step);
			var best = Enumerable.Range(-nx, 2 * nx + 1).SelectMany(ix => Enumerable.Range(-ny, 2 * ny + 1).Select(iy => new Vector3(ix * step, iy * step, 0)))
				.OrderBy(v => v.X * v.X + v.Y * v.Y)
				.Cast<Vector3?>()
				.FirstOrDefault(v => Fits(v.Value));
			return best is { } s ? Matrix3.To(cs.WithOrg(cs.Org + s)) : null;
		}
	}
}
