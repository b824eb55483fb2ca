/*
 * Joins polyline pieces interactively into one path. Each pointer move builds a preview:
 * CreateSlice trims the snapped polyline to the piece between its crossings with the drawing's
 * polylines. JoinPlines then reverses and reshapes ends to attach that piece to the path built so
 * far. A plain click accepts the preview, pushing a snapshot on mUndo and the source entity on
 * mRmv; Shift-click steps back, Ctrl-click closes the path, and Escape drops all state. Completed
 * either commits the path and removes the consumed entities, or with Alt held stitches every
 * polyline in the drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixtador.Static;

namespace Flux
{
    internal class Joiner : DwgWidget
    {
        /// <summary>
        /// Static, shared by all instances: the gap tolerance for Ctrl-closing and Alt-stitching,
        /// set from input box 0.
        /// </summary>
        static double Threshold = 100;

        Pline mPline;
        Pline mNext;
        /// <summary>
        /// Entities consumed by accepted clicks, kept in step with mUndo so Shift-click drops the
        /// matching one.
        /// </summary>
        readonly List<E2Pline> mRmv;
        /// <summary>
        /// Snapshot of the path after each accepted click; the last entry is the current path.
        /// </summary>
        readonly List<Pline> mUndo;

        public Joiner(Drawing2 dwg)
            : base(dwg, EMode.Join, 1, 0x0e08, 0x0e09)
        {
            KeyboardMouseTandem = true;
            mUndo = new List<Pline>();
            mRmv = new List<E2Pline>();
            Arg[0] = Threshold;
        }
        protected override void Completed()
        {
            if (UI.AltPressed)
            {
                var e2ps = Dwg.E2Plines.ToArray();
                List<int> ii;
                // ii indexes into e2ps, so removals use the same array snapshot taken before the
                // entity list changes.
                PlineStitcher.Stitch(e2ps.Select(e => e.Pline).ToList(), Threshold, 1e-6, out List<Pline> ee, out ii);
                if (ee != null)
                {
                    ii.ForEach(r => Dwg.Entities.Remove(e2ps[r]));
                    // Each stitched result is split into loops and only the largest-area loop is
                    // added.
                    Dwg.Entities.AddRange(from p in ee select new E2Pline(p.CleanupLoops().MaxBy(q => q.Area)));
                }
            }
            else if (mPline != null && mPline.Count > 0)
            {
                Dwg.Entities.RemoveRange(mRmv);
                mPline.Cleanup(true, 0);
                Dwg.Add(mPline);
            }
            mRmv.Clear();
            mUndo.Clear();
            mPline = null;
        }
        protected override void DrawMore()
        {
            var pl = mNext ?? mPline;
            if (pl != null)
            {
                Lux.DrawPline(pl);
                Lux.Draw(EDraw.Lines, new Point2[] { pl.P1, pl.P2 });
            }
        }
        protected override void OnMouse(int phase, bool click)
        {
            mNext = null;
            var e2p = Snap.Entity as E2Pline;
            if (e2p != null)
            {
                var newpl = e2p.Pline;
                if (mPline == null)
                    mNext = CreateSlice(newpl);
                else
                {
                    mNext = mPline.Clone();
                    // If the pointer lies on the path itself, the path is passed as both
                    // arguments, so JoinPlines pulls its own end onto its start instead of adding
                    // a slice.
                    var newopl = mNext.DistTo(P0).IsZero() ? mNext : CreateSlice(newpl);
                    if (newopl != null && !JoinPlines(ref mNext, ref newopl)) mNext = null;
                }
            }
            if (click)
            {
                if (UI.ShiftPressed)
                {
                    if (mUndo.Count > 0)
                    {
                        // Undo drops the latest snapshot and falls back to the previous one, or
                        // null when none remains.
                        mUndo.RemoveLast();
                        mPline = mUndo.LastOrDefault();
                        mRmv.RemoveLast();
                    }
                }
                else if (UI.CtrlPressed)
                {
                    // Closing happens only when the path's two ends are closer than Threshold.
                    if (mPline != null)
                        if (mPline.P1.DistTo(mPline.P2) < Threshold)
                        {
                            // The closed path is rebuilt as last segment, first segment, then the
                            // middle ones; the first two are reshaped by ManglePlines so they meet
                            // before appending.
                            var r = mPline;
                            var plast = r[r.Count - 1].ToPline();
                            var pfirst = mPline[0].ToPline();
                            ManglePlines(ref plast, ref pfirst);
                            plast.TryAppend(pfirst, 0);
                            for (int s = 1; s < mPline.Count - 1; s++)
                                plast.Add(mPline[s]);
                            plast.Close();
                            mPline = plast;
                        }
                }
                else if (mNext != null)
                {
                    mPline = mNext.Clone();
                    mUndo.Add(mPline);
                    mRmv.Add(e2p);
                }
            }
            RejectClick = !UI.CtrlPressed && !UI.AltPressed && !(mPline?.IsClosed ?? false);
        }
        protected internal override void PanelKeyPressed(System.Windows.Input.Key key)
        {
            base.PanelKeyPressed(key);
            if (key == System.Windows.Input.Key.Escape)
            {
                mNext = null;
                mPline = null;
                mUndo.Clear();
                mRmv.Clear();
            }
        }
        protected override void TypedIn(int box, double value)
        {
            // Writes the static value, so the new tolerance also seeds Arg[0] of later instances.
            if (box == 0) Threshold = value;
        }
        /// <summary>
        /// Returns the part of pline around P0 bounded by crossings with the drawing's polylines,
        /// as a parameter range whose integer part is a segment index and whose fraction is the
        /// position on that segment.
        /// </summary>
        Pline CreateSlice(Pline pline)
        {
            if (!Snap.Segment.HasValue) return null;
            Segment seg = Snap.Segment.Value;
            double lie = seg.GetLie(P0).Clamp(0, 1), a, b;
            var plines = Dwg.E2Plines.Select(e => e.Pline).ToList();
            double[] lies = seg.GetTrimLies(lie, plines);
            a = lies[0].Clamp();
            b = lies[1].Clamp();
            int closestSegIdx = pline.GetClosestSeg(seg.Midpoint);
            int idx = closestSegIdx, n = pline.Count;
            // A start lie of 0 means no crossing before the click on this segment, so earlier
            // segments are scanned from their far end. An open polyline stops at segment 0; a
            // closed one wraps up to n steps and gives null if none crosses.
            if (a.EQ(0))
            {
                int nn = pline.IsClosed ? n : closestSegIdx - 0;
                int k;
                for (k = 1; k <= nn; k++)
                {
                    idx = (closestSegIdx - k + n) % n;
                    lies = pline[idx].GetTrimLies(0.999999, plines);
                    if (!lies[0].EQ(0)) { a = lies[0]; break; }
                }
                if (pline.IsClosed && k > nn) return null;
            }
            // Adding the segment index turns the fraction into a polyline parameter: a crossing at
            // 0.4 on segment 2 gives a = 2.4.
            a += idx;
            idx = closestSegIdx;
            if (b.EQ(1))
            {
                // Mirrors the backward scan; on an open polyline with no crossing, b ends at 1 +
                // (n - 1) = n, the far end.
                int nn = pline.IsClosed ? n : n - 1 - closestSegIdx;
                for (int k = 1; k <= nn; k++)
                {
                    idx = (closestSegIdx + k) % n;
                    lies = pline[idx].GetTrimLies(1E-6, plines);
                    if (!lies[1].EQ(1)) { b = lies[1]; break; }
                }
            }
            b += idx;
            // Equal bounds mean an empty piece, so null is returned.
            return a.EQ(b) ? null : pline.Slice(a, b);
        }
        bool JoinPlines(ref Pline pl1, ref Pline pl2)
        {
            if (pl1 == null || pl2 == null) return false;
            if (pl1.Count < 1)
            {
                pl1 = pl2.Clone();
                return true;
            }
            if (pl1.Equals(pl2)) return ManglePlines(ref pl1, ref pl1);
            // The distances are end-to-start, end-to-end, start-to-start and start-to-end. The
            // reversals bring the nearest pair to pl1's end and pl2's start; for example, index 3
            // (pl1.P1 nearest pl2.P2) reverses both.
            double[] ds = new double[] { pl1.P2.DistTo(pl2.P1), pl1.P2.DistTo(pl2.P2), pl1.P1.DistTo(pl2.P1), pl1.P1.DistTo(pl2.P2) };
            int i = ds.MinIndex(d => d);
            switch (i)
            {
                case 1: pl2.Reverse(); break;
                case 2: pl1.Reverse(); break;
                case 3: pl1.Reverse(); pl2.Reverse(); break;
            }
            // Ends that do not already fit are reshaped first; TryAppend with tolerance 0 then
            // needs exact contact.
            bool c = pl1.CanAppend(pl2) || ManglePlines(ref pl1, ref pl2);
            if (c) c = pl1.TryAppend(pl2, 0);
            return c;
        }
        /// <summary>
        /// Reshapes pl1's last segment and/or pl2's first so they meet exactly. Returns false for a
        /// closed input or when neither new arc centre exists. Both refs may name the same variable
        /// when a path is closed on itself.
        /// </summary>
        bool ManglePlines(ref Pline pl1, ref Pline pl2)
        {
            if (pl1.IsClosed || pl2.IsClosed) return false;
            int n = pl1.Count;
            var s1 = pl1[n - 1];
            var s2 = pl2[0];
            if (s1.B.EQ(s2.A)) return true;
            Point2[] pts = s1.GetIntersections(s2, true, true, true);
            // With no crossing, a straight s1 is re-ended at s2.A; otherwise a straight s2 is
            // restarted at s1.B, and two arcs of equal radius extend s1.
            if (pts.IsBlank())
            {
                if (!s1.IsCurved)
                    ReplaceSegment(ref pl1, n - 1, new Segment(s1.A, s1.Center, s2.A, s1.IsCCW));
                else if (!s2.IsCurved)
                    ReplaceSegment(ref pl2, 0, new Segment(s1.B, s2.Center, s2.B, s1.IsCCW));
                else if (s1.Radius.EQ(s2.Radius))
                    ReplaceSegment(ref pl1, n - 1, new Segment(s1.A, s1.Center, s2.A, s1.IsCCW));
                else
                {
                    // For unequal arcs, each candidate is the circle of the same radius through
                    // the new ends whose centre lies nearest the old one; the change with the
                    // smaller centre shift is used.
                    var c1 = (new Point2[] {
                        Geo.Get2PCircleCenter(s1.A, s2.A, s1.Radius, true),
                        Geo.Get2PCircleCenter(s1.A, s2.A, s1.Radius, false) }).Select((p, d) => (p, d: p.DistToSq(s1.Center))).MinBy(a => a.d);
                    var c2 = (new Point2[] {
                        Geo.Get2PCircleCenter(s1.B, s2.B, s2.Radius, true),
                        Geo.Get2PCircleCenter(s1.B, s2.B, s2.Radius, false) }).Select((p, d) => (p, d: p.DistToSq(s2.Center))).MinBy(p => p.d);
                    if (c1.p.IsNil && c2.p.IsNil) return false;
                    if (c2.p.IsNil || (!c1.p.IsNil && c1.d < c2.d))
                        ReplaceSegment(ref pl1, n - 1, new Segment(s1.A, c1.p, s2.A, s1.IsCCW));
                    else
                        ReplaceSegment(ref pl2, 0, new Segment(s1.B, c2.p, s2.B, s2.IsCCW));
                }
            }
            else
            {
                // With crossings, the one nearest s1.B is the candidate join point.
                var IP = pts.MinBy(p => p.DistTo(s1.B));
                // A crossing in the first half of s1's chord or past the middle of s2's chord
                // would cut off most of a segment, so s1 is instead stretched to s2.A.
                if (IP.LieOn(s1.A, s1.B) < 0.5 || IP.LieOn(s2.A, s2.B) > 0.5)
                {
                    var p = s2.A;
                    var cen = s1.Center;
                    if (s1.IsCurved)
                    {
                        var dx = p.X - s1.B.X;
                        var dy = p.Y - s1.B.Y;
                        // For an arc, the new centre passes through s1.A, s2.A and s1's midpoint
                        // shifted by half the end movement, keeping the bulge; the old centre is
                        // the fallback.
                        var mp = s1.Midpoint.Move(dx / 2, dy / 2);
                        cen = Geo.Get3PCircleCenter(s1.A, mp, s2.A);
                        if (cen.IsNil) cen = s1.Center;
                    }
                    ReplaceSegment(ref pl1, n - 1, new Segment(s1.A, cen.IsNil ? s1.Center : cen, p, s1.IsCCW));
                }
                else
                {
                    // Otherwise both segments are trimmed to end and start at the crossing.
                    ReplaceSegment(ref pl1, n - 1, new Segment(s1.A, s1.Center, IP, s1.IsCCW));
                    ReplaceSegment(ref pl2, 0, new Segment(IP, s2.Center, s2.B, s2.IsCCW));
                }
            }
            return true;
        }
        internal static void ReplaceSegment(ref Pline pl, int i, Segment newSeg)
        {
            // pl is replaced by a new polyline, which is why callers pass refs; only the first
            // result of SegReplaced is kept.
            pl = pl.SegReplaced(i, newSeg)[0];
        }
    }
}
