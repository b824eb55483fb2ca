/*
 * Rounds the corner nearest the pick with an arc of the typed radius, tangent to the picked
 * segment and to its neighbour at that corner. The radius stays in a static field between uses.
 */
using static Flux.Geo;

namespace Flux
{
	internal sealed class FilletCornerMaker : CornerModifier
	{
		private static double Radius = 2 * AnInch;
		private Point2 mDiscardPt;

		//--------------------------------------------------|

		public FilletCornerMaker(Drawing2 dwg)
			: base(dwg, EMode.Fillet, 1, 3526, 3527)
		{
			Arg[0] = Radius;
		}

		//--------------------------------------------------|

		protected override void Completed()
		{
			base.Completed();
			Radius = Arg[0];
		}

		protected override Pline? GetDetour()
		{
			if (mEP == null) return null;

			var plOrig = mEP.Pline;
			int c = plOrig.Count;
			var seg = plOrig[mIdx];
			bool start = Lie < 0.5;

			if (plOrig.IsOpen)
			{
				if (start ? mIdx == 0 : mIdx == c - 1)
					return null;
			}

			var seg2 = start
				? plOrig[(mIdx - 1 + c) % c]
				: plOrig[(mIdx + 1) % c];

			//Tangent segments can't be filleted
			if (seg.GetSlopeAt(1).EQ(seg2.GetSlopeAt(0))) return null;

			FilletData a;
			a.r = Arg[0];
			// Quarter points of each segment are passed as hints to pick among the possible
			// tangent circles; a nil centre means no circle fits.
			a.cen = GetTTRCircle(seg, seg2,
				seg.GetPointAt(0.25), seg2.GetPointAt(0.75), a.r);
			if (a.cen.IsNil) return null; //No more info we can provide; move on

			Point2 pa = getseg0Tangent(seg.A, seg);
			Point2 pb = getseg0Tangent(seg2.B, seg2);

			// Coinciding tangent points would give a zero-length arc, and each point must lie on
			// its own segment.
			if (pa.IsNil || pb.IsNil || pa.EQ(pb)) return null;
			//Fillet those points, returning remainder pline
			if (!seg.DistTo(pa, false).IsZero() ||
				!seg2.DistTo(pb, false).IsZero()) return null;

			mDiscardPt = start ? plOrig[mIdx].A : plOrig[mIdx].B;
			return new Pline().Add(pa, a.cen, !pa.LeftOf(a.cen, pb)).Add(pb);

			// For a line this returns the foot of the perpendicular from the centre; for an arc it
			// returns the circle intersection closest to pin.
			Point2 getseg0Tangent(Point2 pin, Segment seg)
			{
				if (!seg.IsCurved) return a.cen.SnapToLine(seg.A, seg.B);
				
				Point2 res = default;
				CircleXCircleClosest(pin, a.cen, a.r, seg.Center, seg.Radius, ref res);
				return res;
			}
		}

		protected override Point2 GetDiscardPoint() => mDiscardPt;

		//--------------------------------------------------|

		private struct FilletData
		{
			public Point2 cen;
			public double r; //Target fillet radius
		}
	}
}
