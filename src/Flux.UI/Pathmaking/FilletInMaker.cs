/*
 * Builds the preview path for an inward fillet at a polyline corner. Lie picks which end of the
 * picked segment is the corner. The corner becomes the centre of an arc of radius |Arg[0]|,
 * joining the points on the two adjoining segments at that distance from it. The corner is
 * reported as the discard point, and the pointer decides which way the arc turns. The last radius
 * used is kept for the next use.
 */
using System;
using System.Linq;
using ixtador.Static;

namespace Flux
{
    internal sealed class FilletInMaker : CornerModifier
    {
        /// <summary>
        /// Static, so the radius stored in Completed seeds Arg[0] of the next instance.
        /// </summary>
        private static double Radius = Widget.AnInch;
        /// <summary>
        /// NaN until GetDetour first runs after a mouse event, so the arc side is sampled once per
        /// pointer move.
        /// </summary>
        private double mUnsnappedLie;
        private Point2 mDiscardPt;

        public FilletInMaker(Drawing2 dwg) : base(dwg, EMode.InFillet, 1, 0x0dcd, 0x0dce)
        {
            Arg[0] = Radius;
        }

        protected override void Completed()
        {
            base.Completed();
            Radius = Arg[0];
        }

        protected override Pline GetDetour()
        {
            if (mEP == null) return null;
            Pline ec = mEP.Pline;
            int n = ec.Count;
            double rr = Math.Abs(Arg[0]);
            if (rr == 0) return null;
            Segment s1 = ec[mIdx];
            if (s1.IsCircle || rr > s1.Length) return null;
            // Lie below 0.5 picks the corner at s1.A with the previous segment, otherwise s1.B
            // with the next; an open polyline has no neighbour before its first or after its last
            // segment.
            bool b = Lie < 0.5;
            if (ec.IsOpen && (b ? mIdx == 0 : mIdx == n - 1)) return null;
            var s2 = b ? ec[(mIdx - 1 + n) % n] : ec[(mIdx + 1) % n];
            if (rr > s2.Length) return null;
            Point2 cen = mDiscardPt = b ? s1.A : s1.B;
            Point2 f, g;
            Segment h;
            // On an arc, f is where the circle of radius rr about the corner crosses s1, keeping
            // the crossing nearest the corner that falls on the arc; on a line, f is rr along s1,
            // stepping from A with the slope or from B against it.
            if (s1.IsCurved)
            {
                Point2[] ip;
                if (!Geo.CircleXCircle(cen, rr, s1.Center, s1.Radius, out ip)) return null;
                ip = ip.Where(x => s1.GetLie(x).Between(0, 1)).ToArray();
                if (ip.Length == 0) return null;
                f = ip.OrderBy(x => x.DistTo(cen)).First();
            }
            else
                f = cen.RadialMove(rr, b ? s1.Slope : s1.Slope + Math.PI);
            if (s2.IsCurved)
            {
                Point2[] ip;
                if (!Geo.CircleXCircle(cen, rr, s2.Center, s2.Radius, out ip)) return null;
                ip = ip.Where(x => s2.GetLie(x).Between(0, 1)).ToArray();
                if (ip.Length == 0) return null;
                g = ip.OrderBy(x => x.DistTo(cen)).First();
            }
            else
                g = cen.RadialMove(rr, b ? s2.Slope + Math.PI : s2.Slope);
            h = new Segment(f, cen, g, true);
            if (mUnsnappedLie.IsNaN())
                mUnsnappedLie = h.GetLie(GLMouse.Pos2D);
            // The arc from f to g is centred on the corner; its winding follows which side of the
            // line f to corner the pointer's point on h falls.
            return new Pline().Add(f, cen, !h.GetPointAt(mUnsnappedLie).LeftOf(f, cen)).Add(g);
        }

        protected override Point2 GetDiscardPoint()
        {
            return mDiscardPt;
        }

        protected override void OnMouse(int phase, bool click)
        {
            base.OnMouse(phase, click);
            mUnsnappedLie = double.NaN;
        }
    }
}
