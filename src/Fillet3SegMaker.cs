/*
 * Replaces the picked segment with an arc tangent to it and to both neighbours, taken from the
 * circle tangent to all three. An open pline needs a segment on each side of the picked one. A
 * curved picked segment already tangent at both joins gives no detour, and neither does a curved
 * neighbour tangent at its join.
 */
using System;

namespace Flux
{
	internal sealed class Fillet3SegMaker : OnePlineModifier
	{
		public Fillet3SegMaker(Drawing2 dwg)
			: base(dwg, EMode.Fillet3Seg, 1, 3525, 0) { }

		protected override Pline? GetDetour()
		{
			if (mEP == null || (mEP.Pline.IsOpen &&
				!mIdx.Between(1, mEP.Pline.Count - 2)))
				return null;

			var pl = mEP.Pline;
			var seg0 = pl[(mIdx - 1 + pl.Count) % pl.Count];
			var seg1 = pl[mIdx];
			var seg2 = pl[(mIdx + 1) % pl.Count];

			var a1o = seg1.GetSlopeAt(0).EQ(seg0.GetSlopeAt(1));
			var b2o = seg1.GetSlopeAt(1).EQ(seg2.GetSlopeAt(0));
			if (seg1.IsCurved & a1o && b2o) return null;
			if (seg0.IsCurved && a1o) return null;
			if (seg2.IsCurved && b2o) return null;

			var circle = Geo.GetTTTCircle(seg0, seg1, seg2,
				seg0.Midpoint, seg1.Midpoint, seg2.Midpoint);
			if (circle == null) return null;
			Point2 cen = circle.Item1;

			// For an arc, the tangent point is the first intersection of the two circles; for a
			// line, it is the foot of the perpendicular from the centre.
			Point2 GetSegTangent(Segment seg) =>
				(seg.IsCurved && Geo.CircleXCircle(cen, circle.Item2,
					seg.Center, seg.Radius, out var pt))
					? pt[0] : cen.SnapToLine(seg.A, seg.B);

			var pa = GetSegTangent(seg0);
			var pb = GetSegTangent(seg1);
			var pc = GetSegTangent(seg2);

			// Each tangent point must lie on its segment itself, not on the extension.
			if (!seg0.DistTo(pa, false).IsZero() || !seg1.DistTo(pb, false).IsZero()
				|| !seg2.DistTo(pc, false).IsZero()) return null;

			// The arc runs from pa around cen to pc, its direction chosen by which side of pa→pc
			// the middle tangent point lies on.
			return new Pline().Add(pa, cen, !pb.LeftOf(pa, pc)).Add(pc);
		}

		protected override Point2 GetDiscardPoint() => mEP.Pline[mIdx].A;
	}
}
