namespace Flux
{
	public partial class BendMount
	{
		/// <summary>The mount may be turned round</summary>
		public bool CanFlip => Tool.CanFlip;

		/// <summary>Turns the mount round (its y mirrored), with the mount locked to it when the two turn together</summary>
		public void DoFlip()
		{
			// Only the state of the mount locked to this one is compared, so it ends up turned the
			// same way as this one. It is never toggled out of step.
			Flip();
			if (Tool.FlipTogether && LockedMount is { } lm && lm.IsFlipped != IsFlipped) lm.Flip();
			if (Tool.FlipTogether && Setup != null)
				foreach (var a in Setup.Mounts.Where(a => a != this && a.LockedMount == this && a.IsFlipped != IsFlipped).ToList()) a.Flip();
			Setup?.Owner?.Validate();
		}

		void Flip()
		{
			IsFlipped = !IsFlipped;
			// Y is mirrored about the die centre line (y = 0), so flipping twice gives back the
			// same point.
			MountPt = new Point3(MountPt.X, -MountPt.Y, MountPt.Z);
		}

		/// <summary>The mount's length follows another mount locked to it (a blade's holder) or a hem block's stop</summary>
		public bool IsLengthLocked => Tool.SplFlavor == BTool.ESplFlavor.HemBlock || (Setup?.Mounts.Any(a => a != this && a.LockedMount == this) ?? false);

		/// <summary>An adapter may be taken off when nothing stands on it</summary>
		public bool CanRemove => Tool is BAdapter && Setup != null && Setup.GetDownstreamMounts(this).Count == 0;

		/// <summary>Takes the mount (and the mounts locked to it) off the setup</summary>
		public void Remove()
		{
			if (Setup == null) return;
			Setup.Mounts.Remove(this);
			// Mounts locked to this one go with it, so none is left pointing at a mount that is no
			// longer in the setup.
			Setup.Mounts.RemoveAll(a => a.LockedMount == this);
			Setup.Owner?.Validate();
		}

		/// <summary>How many sensor pairs the mount's ACB pieces can carry (at least one)</summary>
		public int MaxSensorCount => Math.Max(1, Pieces.Count(a => a.Kind == BTool.EPiece.ACB));

		/// <summary>How many sensor pairs the mount uses (0: as many as it can carry)</summary>
		public int SensorCount { get => mSensorCount; set => mSensorCount = Math.Clamp(value, 0, MaxSensorCount); }
		int mSensorCount;

		/// <summary>An adapter of the inventory the mount could stand on (on its side, usable on the machine, not already
		/// under it); null if none</summary>
		public BAdapter PossibleAdapter
		{
			get
			{
				var under = Setup?.GetAdapterMounts(this).Select(a => a.Tool).ToHashSet() ?? [];
				var mc = Setup?.BMachine;
				return Setup?.Owner?.Inventory?.Tools.OfType<BAdapter>()
					.Where(a => a.IsUpper == IsUpper && (mc == null || mc.CanUse(a)) && !under.Contains(a) && a.BottomValency == Tool.TopValency)
					.OrderBy(a => a.Height).FirstOrDefault();
			}
		}

		/// <summary>Puts the possible adapter under the mount (as long as it): the mount and what it carries move away from
		/// the beam by the adapter's height. Null when there is no adapter or the stock cannot make it up.</summary>
		public BendMount AddAdapter()
		{
			if (PossibleAdapter is not { } ad) return null;
			// Compose takes a whole length, so the mount's length is rounded to the nearest mm
			// here. The double overload rounds up instead.
			var m = Compose(ad, Setup, this, (int) Math.Round(Length), EMountFlags.IndexLeft);
			if (m == null) return null;
			m.MountPt = new Point3(m.MountPt.X, MountPt.Y, MountPt.Z);
			// Upper mounts hang from the ram, so moving away from the beam means negative z. With
			// a 100 mm adapter, a die at z 0 goes to z 100 and a punch at 0 goes to -100.
			double dz = IsUpper ? -ad.Height : ad.Height;
			// The list is fixed before anything moves. The adapter is added only after the move,
			// so it stays at the beam.
			foreach (var a in Setup.GetDownstreamMounts(this).Append(this).Distinct().ToList())
				a.MountPt = a.MountPt.Move(0, 0, dz);
			Setup.Mounts.Add(m);
			Setup.Owner?.Validate();
			return m;
		}

		/// <summary>A hem block of the inventory that could be put beside this die (null for other tools, or none)</summary>
		public BTool PossibleHemBlock
			=> Tool is BDie && !Tool.IsHemBlock && Setup?.Mounts.Any(a => a.Tool.IsHemBlock) != true
				? Setup?.Owner?.Inventory?.Tools.FirstOrDefault(a => a.IsHemBlock && a.Stock.Any(s => s.Value > 0)) : null;

		/// <summary>Puts the possible hem block beside the die, to its right, as long as the stock allows up to the die's
		/// length; null when there is none</summary>
		public BendMount AddHemBlock()
		{
			if (PossibleHemBlock is not { } hb) return null;
			var m = Compose(hb, Setup, null, (int) Math.Round(Length), EMountFlags.None);
			if (m == null) return null;
			// The block's centre is half its length right of the die's right end, so the two abut.
			// For a die over 0..500 and a 100 mm block, the centre is at 550.
			m.MountPt = new Point3(XSpan.Max + m.Length / 2, MountPt.Y, MountPt.Z);
			Setup.Mounts.Add(m);
			Setup.Owner?.Validate();
			return m;
		}

		/// <summary>The mount's view (null when not shown)</summary>
		public VModel VModel => Lux.FindVMByObj(this);

		/// <summary>The mount (or its view) is in the selection</summary>
		public bool IsSelected
		{
			get
			{
				var vm = VModel;
				bool Is(object o) => o == this || (vm != null && o == vm) || o is VModel v && v.Obj == this;
				// A string is also IEnumerable (of chars), so it must be matched before the
				// collection case.
				return BHub.Selection switch
				{
					null => false,
					string => false,
					System.Collections.IEnumerable e => e.Cast<object>().Any(Is),
					var o => Is(o),
				};
			}
		}

		/// <summary>Takes new pieces (null: keeps them) and shows the mount again</summary>
		public void Refresh(List<BTool.Piece> pieces)
		{
			if (pieces != null) Pieces = pieces;
			VModel?.Redraw();
			Setup?.Owner?.Validate();
		}

		/// <summary>The opening (mm) left between the punch and die stacks over the mount's span with the ram open:
		/// the machine's open height less the tallest stack on each side (negative when the stacks are too tall)</summary>
		public double Airgap
		{
			get
			{
				if (Setup?.BMachine is not { } mc) return 0;
				double Stack(bool upper) => Setup.Mounts.Where(a => a.IsUpper == upper && a.XSpan.Overlaps(XSpan))
					.Select(a => a.Tool.Height + Math.Abs(a.MountPt.Z)).DefaultIfEmpty(0).Max();
				// For example, an open height of 500 with stacks of 200 and 150 leaves 150. A
				// stack's height includes its mount's |z|, so adapters under it count.
				return mc.OpenHeight - Stack(true) - Stack(false);
			}
		}

		/// <summary>The faces of the mount's solid (its tool outline run along its length) as plane surfaces, trimmed
		/// to the faces' outlines (table coordinates)</summary>
		public void ExportSurfaces(List<Surface> surfaces)
		{
			double x0 = XSpan.Min, x1 = XSpan.Max, flip = IsFlipped ? -1 : 1;
			Point3 P(double x, Point2 p) => new(x, MountPt.Y + flip * p.X, MountPt.Z + p.Y);
			foreach (var pl in Tool.Shape)
			{
				var pts = pl.Discretize(BTool.TessErr);
				if (pts.Count < 3) continue;
				for (int i = 0; i < pts.Count; i++)
				{
					Point2 a = pts[i], b = pts[(i + 1) % pts.Count];
					// Zero-length edges are skipped, since they would give a degenerate frame.
					if (a.DistTo(b) < 1e-6) continue;
					Point3 a0 = P(x0, a), b0 = P(x0, b), b1 = P(x1, b), a1 = P(x1, a);
					var cs = new CoordSystem(a0, (a1 - a0).Normalized(), (b0 - a0).Normalized());
					surfaces.Add(Trimmed(new Plane(cs), a0, b0, b1, a1));
				}
				foreach (double x in new[] { x0, x1 })
				{
					var ring = pts.Select(p => P(x, p)).ToList();
					var d = (ring[1] - ring[0]).Normalized();
					var cs = new CoordSystem(ring[0], d, (x == x0 ? -Vector3.XAxis : Vector3.XAxis) * d);
					surfaces.Add(Trimmed(new Plane(cs), [.. ring]));
				}
			}
		}

		static Surface Trimmed(Surface s, params Point3[] ring)
		{
			// Each edge is a degree-1 NURBS with knots 0,0,1,1, that is, a straight segment. The
			// last point joins back to the first, closing the contour.
			s.Trims.Add(new Contour3(ring.Select((p, i) => (Curve3) new NurbCurve3([p, ring[(i + 1) % ring.Length]], [1, 1], 1, [0, 0, 1, 1]))));
			return s;
		}
	}
}
