/*
 * Cuts a rectangular keyslot into an arc segment of a polyline, W wide and D deep, centred on the
 * radius at angle Ang, with its mouth points on the arc. OnMouse records the arc under the
 * pointer, and GetDetour builds the four-point slot path from it. GetDiscardPoint gives the arc
 * point at Ang that the slot replaces.
 */
using System;
using ixtador.Static;

namespace Flux
{
    internal sealed class KeyslotMaker : OnePlineModifier
    {
        private Segment mSeg;
        private double mfRad;
        static readonly double W = 2 * Widget.AnInch, D = Widget.AnInch, Ang = Math.PI / 2;

        public static double W1 => W;

        public KeyslotMaker(Drawing2 dwg)
        : base(dwg, EMode.Keyslot, 1, 0x09ec, 0x09ed)
        {
            KeyboardMouseTandem = true;
            SetInputType(2, EWidgetInput.Angle);
            Arg[0] = W;
            Arg[1] = D;
            Arg[2] = Ang;
        }

        protected override void OnMouse(int phase, bool click)
        {
            base.OnMouse(phase, click);
            if (mEP == null) return;
            mSeg = mEP.Pline[mIdx];
            mfRad = mSeg.Radius;
        }

        protected override Point2 GetDiscardPoint()
        {
            return mSeg.Center.RadialMove(mfRad, Arg[2]);
        }

        protected override Pline GetDetour()
        {
            if (mEP == null || !mSeg.IsCurved) return null;
            double w = Math.Abs(Arg[0]) / 2,
                md = Arg[1],
                ang = Arg[2];
            if (w.IsZero() || md.IsZero() || w > mfRad - 1E-6) return null;
            // The radius at ang must cross the arc within its span.
            if (!mSeg.GetLie(mSeg.Center.RadialMove(mfRad, ang)).Between(0, 1)) return null;
            // p1 sits on that radius where a chord of width W meets the circle, so p3 and p4, w
            // either side of p1, lie on the arc; with radius 10 and W 2, p1 is at √99 ≈ 9.95.
            Point2 cen = mSeg.Center, p1 = cen.RadialMove(Math.Sqrt(mfRad * mfRad - (Arg[0] * Arg[0] / 4)), ang), p2 = cen.RadialMove(mfRad - md, ang);
            Point2 pr = p2.RadialMove(w, ang + (Math.PI / 2)), pl = p2.RadialMove(w, ang - (Math.PI / 2));
            // A positive depth must take the slot corners inside the arc: with radius 10 and w 1,
            // md below about 0.05 is rejected; a negative depth skips this check.
            if (md > 0 && (mSeg.Center.DistToSq(pr) - (mfRad * mfRad)) > 1E-12) return null;
            Point2 p3 = p1.RadialMove(w, ang + (Math.PI / 2)), p4 = p1.RadialMove(w, ang - (Math.PI / 2));
            double lie1 = mSeg.GetLie(p3), lie2 = mSeg.GetLie(p4);
            if (!lie1.Between(0, 1) || !lie2.Between(0, 1)) return null;
            return new Pline().Add(p3).Add(pr).Add(pl).Add(p4);
        }
    }

}
