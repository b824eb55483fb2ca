/*
 * Lets the user move, or copy and move, the selected placements of a FlatArranger with the mouse,
 * with optional snapping. The constructor records the selection and its starting positions and
 * angles, and clones the selection when copying. It then builds a BoundSnaps helper and one of two
 * DwgSnap sources (outline plines, or NFP regions computed on a background task), and finally
 * attaches to mouse and key notifications. Each mouse motion runs ComputeSnap and shifts every
 * selected placement and the cached selection bound by the same delta. A mouse-up or drag commits
 * with an undo mark, Ctrl+wheel rotates about the anchor and rebuilds the snaps, and Escape
 * restores the starting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
#nullable enable
namespace Flux
{
    /// <summary>
    /// One interactive move session; mPcmts, the anchor mPt and the two snap helpers form shared
    /// state that every motion and rotation keeps in step.
    /// </summary>
    internal class PlacementMover : VModel
    {
        /// <summary>
        /// Background task id, requested once on the first NFP preparation and reused by later
        /// calls from Rotate.
        /// </summary>
        private int _taskId;
        private bool miCopy;
        private bool miCommonline;
        private bool miDrag;
        /// <summary>
        /// Copies made at the starting poses of the selected placements; the originals in mPcmts
        /// are the ones that move, so the copies stay behind. Cancel removes them from
        /// mFa.Children.
        /// </summary>
        private List<FlatArranger.Placement> mCopies;
        private bool miNFPSnaps;
        private Point2 mPt;
        private bool miShowSeqLines;
        private FlatArranger mFa;
        /// <summary>
        /// Indexed in parallel with mPcmts; Cancel restores each placement from the same index here
        /// and in mInitialAngles.
        /// </summary>
        private Point2[] mInitialPts;
        private double[] mInitialAngles;
        /// <summary>
        /// Null while NFP snaps are being computed in the background; ComputeSnap checks for null
        /// and skips the DwgSnap step until it is set.
        /// </summary>
        private DwgSnap mSnap;
        private BoundSnaps mBSnap;
        /// <summary>
        /// Radians per wheel notch; only the sign of the wheel delta is used, so each event rotates
        /// by exactly this step.
        /// </summary>
        public double RotateStep = IntExtensions.D2R(5);
        /// <summary>
        /// Invoked by Detach after the mouse and key handlers are removed, both on commit and on
        /// Escape.
        /// </summary>
        public Action OnDetach;
        private FlatArranger.Placement[] mPcmts;
        /// <summary>
        /// The order matters: the selection is read before cloning, BoundSnaps is built after
        /// cloning so it sees any copies in mFa.Children, and Attach comes last so no mouse event
        /// arrives before the snap helpers exist.
        /// </summary>
        public PlacementMover(FlatArranger fa, Point2 ptAnchor, bool iCopy, bool commonline, bool iNFPsnap, bool drag) : base(null)
        {
            mFa = fa;
            mPcmts = mFa.Children.Where(a => a.IsSelected).ToArray();
            mInitialPts = mPcmts.Select(a => a.Pt).ToArray();
            mInitialAngles = mPcmts.Select(a => a.Angle).ToArray();
            mPt = ptAnchor;
            miCopy = iCopy; //side effect, clone for copy here and not in dtor for 1st time performance advantage
            miCommonline = commonline;
            miDrag = drag;
            miNFPSnaps = iNFPsnap;

            if (miCopy)
                ClonePlacements();  //creates copies and doesn't touch the FlatAranger selection

            mBSnap = new BoundSnaps(mFa, mPcmts, commonline);

            if (iNFPsnap)
                PrepareNFPSnaps();
            else PreparePlineSnaps();

            Attach();
        }
        public bool IsAttached { get; private set; }
        public FlatArranger.Placement[] Pcmts => mPcmts;
        /// <summary>
        /// Guarded by IsAttached, so repeated calls register the handlers only once. The current
        /// ShowSequenceLines value is saved here so that Detach can restore it.
        /// </summary>
        public void Attach()
        {
            if (!IsAttached)
            {
                IsAttached = true;
                GLMouse.Register(OnMouse, EMouse.Wheel | EMouse.Motion | EMouse.RLUp | EMouse.Drag);
                KeyNotify.Listen((KeyNotify.EClient)1, KeyWatch);
                MiscActors.Add(this);
                miShowSeqLines = mFa.DisplaySettings.ShowSequenceLines;
                mFa.DisplaySettings.ShowSequenceLines = false;
                Lux.DisablePick = true;
                foreach (FlatArranger.Placement pcmt in mPcmts)
                    pcmt.IsMoving = true;
            }
        }
        /// <summary>
        /// Also the commit path: placements keep their current positions, and only the handlers,
        /// picking, sequence-line display and IsMoving flags are reset.
        /// </summary>
        public void Detach()
        {
            if (IsAttached)
            {
                IsAttached = false;
                GLMouse.Unregister(OnMouse);
                KeyNotify.StopListening(KeyWatch);
                MiscActors.Remove(this);
                OnDetach?.Invoke();
                Lux.DisablePick = false;
                mFa.DisplaySettings.ShowSequenceLines = miShowSeqLines;
                foreach (FlatArranger.Placement pcmt in mPcmts)
                    pcmt.IsMoving = false;
            }
        }
        /// <summary>
        /// The DwgSnap marker is drawn only in pline mode. Guide lines are drawn only when the last
        /// BoundSnaps.Compute found a snap, and the anchor marker is always drawn.
        /// </summary>
        public override void Draw()
        {
            if (!miNFPSnaps && mSnap.Snap != ESnap.Off)
                mSnap.Draw(true);

            if (!mBSnap.PtSnap.IsNil)
                mBSnap.Draw();

            Lux.Layer = ELayer.Sel;
            Lux.Color = new Color32("#FFFF4080");
            Lux.DrawPointMarker(mPt, 12f, float.MaxValue, EPointMarker2D.Plus3D);
        }
        /// <summary>
        /// Removes the copies first, then puts every moved placement back to its recorded point and
        /// angle, then detaches.
        /// </summary>
        private void Cancel()
        {
            if (miCopy)
            {
                foreach (FlatArranger.Placement mCopy in mCopies)
                    mFa.Children.Remove(mCopy);
            }

            for (int i = 0; i < mPcmts.Length; i++)
            {
                mPcmts[i].Pt = mInitialPts[i];
                mPcmts[i].Angle = mInitialAngles[i];
            }

            Detach();
        }
        /// <summary>
        /// The try/finally ensures change tracking and pattern tracking are restored even if adding
        /// a copy throws; the pattern exists only when mFa is a Layout.
        /// </summary>
        private void ClonePlacements()
        {
            var pattern = (mFa as Layout)?.Pattern;
            try
            {
                mFa.IgnoreChanges = true;
                pattern?.UnTrackLayout();

                mCopies = new List<FlatArranger.Placement>(mPcmts.Length);
                foreach (FlatArranger.Placement p in mPcmts)
                {
                    // Each copy takes the original's Tech, point, angle and mirroring at the
                    // starting pose.
                    var p2 = new FlatArranger.Placement(p.Tech, p.Pt, p.Angle, p.Mirrored);
                    mFa.Children.Add(p2);
                    mCopies.Add(p2);
                }
            }
            finally
            {
                mFa.IgnoreChanges = false;
                pattern?.TrackLayout(true);
            }
        }

        /// <summary>
        /// Three stages. DwgSnap first moves the mouse point onto a snap target, with a pick box
        /// tripled in NFP mode. The bound-snap tolerance then shrinks with the kind of snap found:
        /// 0.5 of the pick box for On/Midpoint, 0.25 for Endpoint/Corner, and 1 otherwise. Bound
        /// and segment snapping apply only in NFP mode.
        /// </summary>
        private Point2 ComputeSnap(Point2 ptMouse)
        {
            if (mSnap != null) 
                ptMouse = mSnap.Compute(ptMouse, FX.PickBoxF * (miNFPSnaps ? 3 : 1));

            double pickbox = 1.0;
            if (mSnap != null)
            {
                switch (mSnap.Snap)
                {
                    case ESnap.On:
                    case ESnap.Midpoint:
                        pickbox = 0.5; break;
                    case ESnap.Endpoint:
                    case ESnap.Corner:
                        pickbox = 0.25; break;
                }
            }

            if (miNFPSnaps)
            {

                // If both axes snapped, the bound point wins. With a single axis it still wins
                // unless it lies within 0.001 of the DwgSnap segment and that segment is vertical
                // for a VSnap or horizontal for an HSnap. In that case control falls through and
                // slides along the segment instead.
                if (mBSnap.Compute(ptMouse, mPt, FX.PickBoxF * pickbox))
                {
                    if (!double.IsNaN(mBSnap.VSnap) && !double.IsNaN(mBSnap.HSnap))
                        return mBSnap.PtSnap;
                    else
                    {
                        if (mSnap == null || !mSnap.Segment.HasValue) return mBSnap.PtSnap;

                        Segment seg = mSnap.Segment.Value;

                        if (!seg.DistTo(mBSnap.PtSnap, false).IsZero(0.001))
                            return mBSnap.PtSnap;

                        if (!double.IsNaN(mBSnap.VSnap) && !seg.A.X.EQ(seg.B.X, 0.001))  //fine-Tuning für die smart Segment alignment
                            return mBSnap.PtSnap;

                        if (!double.IsNaN(mBSnap.HSnap) && !seg.A.Y.EQ(seg.B.Y, 0.001))
                            return mBSnap.PtSnap;
                    }
                }

                // The mouse point as DwgSnap left it is passed here, not the bound point.
                if (mSnap?.Segment.HasValue ?? false)
                    ptMouse = mBSnap.SnapAlongSeg(mSnap.Segment.Value, ptMouse, mPt, FX.PickBoxF, miCommonline);
            }

            return ptMouse;
        }
        /// <summary>
        /// Only Escape is consumed, and it cancels the whole move; every other key is reported as
        /// not handled.
        /// </summary>
        private bool KeyWatch(Key key)
        {
            bool handled;
            if (key == Key.Escape)
            {
                Cancel();
                handled = true;
            }
            else handled = false;
            return handled;
        }
        /// <summary>
        /// Example: with mPt at (10,10), a snapped point of (12,15) gives a delta of (2,5). That
        /// delta is added to every placement and to the selection bound, so the bound never has to
        /// be recomputed from the outlines during a plain move.
        /// </summary>
        private void OnMouse(EMouse mask)
        {
            if (mask == EMouse.Motion)
            {
                Point2 point = ComputeSnap(GLMouse.Pos2D);
                Vector2 delta = point - mPt;
                for (int i = 0; i < mPcmts.Length; i++)
                    mPcmts[i].Pt += delta;
                mBSnap.MoveSelectionBounds(delta);
                mPt = point;
                Redraw();
            }
            else if (mask == EMouse.RLUp || (mask == EMouse.Drag && miDrag))
            {
                Undo.Mark(MiscExtensions.XL(6473));
                Detach();
                Redraw();
                GLMouse.Handled = true;
            }
            else if (mask == EMouse.Wheel && UI.CtrlPressed)
            {
                Rotate(RotateStep * Math.Sign(GLMouse.WheelDelta));
                GLMouse.Handled = true;
            }
        }
        /// <summary>
        /// Snaps the axis-aligned bound of the whole selection to the bounds of stationary
        /// placements and, for a Layout, to the usable sheet area. mBounds is fixed at
        /// construction, while mSelectionBound follows the selection through MoveSelectionBounds
        /// and RecomputeSelectionBounds.
        /// </summary>
        private class BoundSnaps
        {
            private Point2 mPtSnap;
            private readonly FlatArranger mFa;
            private readonly FlatArranger.Placement[] mPcmts;
            private readonly FlatArranger.Placement[] mStationaryPcmts;
            private Bound2d mSelectionBound;

            private readonly List<Bound2d> mBounds;
            /// <summary>
            /// Half the standard kerf width in common-line mode when a laser page exists, otherwise
            /// half the nest part gap. It inflates bounds and shifts the drawn guide lines.
            /// </summary>
            private readonly double mHalfBridgeGap;

            public BoundSnaps(FlatArranger fa, FlatArranger.Placement[] selection, bool commonline)
            {
                mFa = fa;
                mPcmts = selection;
                mStationaryPcmts = mFa.Children.Where(a => !a.IsSelected).ToArray();
                HSnap = VSnap = double.NaN;
                mPtSnap = Point2.Nil;
                mHalfBridgeGap = commonline && fa.Config.LaserPage != null ? fa.Config.LaserPage.StdKerfWidth / 2 : fa.Config.Settings.Layout.Nest.PartGap / 2;

                // Common-line mode uses exact transformed outline bounds. Otherwise nest bounds
                // are inflated by half the gap, so two touching inflated bounds leave a full gap
                // between the parts.
                if (commonline)
                    mBounds = mStationaryPcmts.Select(pcmt => pcmt.Tech.NestOutline.KWOutlineWithCurves.Xform(pcmt.Xfm).ExactBound).ToList();
                else mBounds = mStationaryPcmts.Select(pcmt => pcmt.GetNestBound().InflatedL(mHalfBridgeGap)).ToList();

                // The sheet's inner area, pushed out by half the gap. For example, a left margin
                // of 10 with a half gap of 1 gives XMin 9, so a selection bound inflated by 1 that
                // touches it puts the part edge exactly on the margin.
                if (mFa is Layout sheetLayout)
                {
                    Size2 sizeBed = sheetLayout.SheetSize;
                    Margin2 marginBed = sheetLayout.SheetMargin;
                    mBounds.Add(new Bound2d()
                    {
                        XMin = marginBed.Left - mHalfBridgeGap,
                        YMin = marginBed.Bottom - mHalfBridgeGap,
                        XMax = sizeBed.X - marginBed.Right + mHalfBridgeGap,
                        YMax = sizeBed.Y - marginBed.Top + mHalfBridgeGap,
                    });
                }

                RecomputeSelectionBounds(commonline);
            }
            public double HSnap { get; private set; }
            public double VSnap { get; private set; }
            public Point2 PtSnap => mPtSnap;

            /// <summary>
            /// Tests the selection bound at its trial position against every bound. Abutting edges
            /// on the X axis are checked when the two bounds overlap in Y within the pick box, and
            /// likewise for Y. vdX and hdY shrink with each match, so the nearest edge on each axis
            /// wins. For example, with bnd.XMax 100, newBnd.XMin 103 and a pick box of 5: fdx is 3,
            /// dx is -3, and VSnap is 100 minus the half gap.
            /// </summary>
            public bool Compute(Point2 ptMouse, Point2 ptPrev, double pickBoxF)
            {
                HSnap = VSnap = double.NaN;
                mPtSnap = Point2.Nil;
                Bound2d newBnd = mSelectionBound.Translated(ptMouse.X - ptPrev.X, ptMouse.Y - ptPrev.Y);
                double vdX = pickBoxF; //vertical snap distance
                int vsignSelBound = 1; //-1 selection bound min is snaping
                int vsignBound = 0;  //-1 bound max is snaping
                //correspondingly inflate by mHalfBridgeGap

                int hSignSelBound = 1;

                double hdY = pickBoxF; //horizontal snap distance 
                int hSignBound = 0;

                double hDistSnap = 0;
                double vDistSnap = 0;
                for (int i = 0, lim = mBounds.Count - 1; i <= lim; i++)
                {
                    Bound2d bnd = mBounds[i];

                    // Overlap in Y, widened by the pick box, is required before the left and right
                    // faces are compared.
                    if (bnd.YMin < newBnd.YMax + pickBoxF && bnd.YMax > newBnd.YMin - pickBoxF)
                    {
                        //vertical line snaps
                        bool go_out = i == lim;

                        double fdx = Math.Abs(bnd.XMax - newBnd.XMin);

                        if (fdx < vdX)
                        {
                            vDistSnap = bnd.XMax;
                            vdX = fdx;
                            vsignBound = -1;    //right side snap
                            vsignSelBound = 1;
                            go_out = true;
                        }

                        fdx = Math.Abs(bnd.XMin - newBnd.XMax);

                        if (fdx < vdX)
                        {
                            vDistSnap = bnd.XMin;
                            vdX = fdx;
                            vsignBound = 1;     //left side snap
                            vsignSelBound = 1;
                            go_out = true;
                        }

                        if (go_out)
                        {
                            //horizontal lines
                            double fdy = Math.Abs(bnd.YMin - newBnd.YMin);

                            if (fdy < hdY)
                            {
                                hDistSnap = bnd.YMin;
                                hdY = fdy;
                                hSignBound = -1;
                                hSignSelBound = -1;
                            }

                            fdy = Math.Abs(bnd.YMax - newBnd.YMax);

                            if (fdy < hdY)
                            {
                                hDistSnap = bnd.YMax;
                                hdY = fdy;
                                hSignBound = 1;
                                hSignSelBound = -1;
                            }
                        }
                    }

                    // Mirror of the block above: top and bottom faces abut when the bounds overlap
                    // in X, followed by alignment of same-side X edges.
                    if (bnd.XMin < newBnd.XMax + pickBoxF && bnd.XMax > newBnd.XMin - pickBoxF)
                    {
                        bool go_out2 = i == lim;
                        //horizontal line snaps

                        double fdy = Math.Abs(bnd.YMax - newBnd.YMin); //model space is Y upwards positive

                        if (fdy < hdY)
                        {
                            hDistSnap = bnd.YMax;
                            hdY = fdy;
                            hSignBound = -1;
                            hSignSelBound = 1;
                            go_out2 = true;
                        }

                        fdy = Math.Abs(bnd.YMin - newBnd.YMax);

                        if (fdy < hdY)
                        {
                            hDistSnap = bnd.YMin;
                            hdY = fdy;
                            hSignBound = 1; //up side snap
                            hSignSelBound = 1;
                            go_out2 = true;
                        }

                        if (go_out2)
                        {
                            //vertical lines
                            double fdx = Math.Abs(bnd.XMin - newBnd.XMin);

                            if (fdx < vdX)
                            {
                                vDistSnap = bnd.XMin;
                                vdX = fdx;
                                vsignBound = -1;
                                vsignSelBound = -1;
                            }

                            fdx = Math.Abs(bnd.XMax - newBnd.XMax);
                            if (fdx < vdX)
                            {
                                vDistSnap = bnd.XMax;
                                vdX = fdx;
                                vsignBound = 1;
                                vsignSelBound = -1;
                            }
                        }
                    }
                }

                // A zero sign means no edge came within the pick box on that axis; with both zero,
                // PtSnap stays Nil and HSnap and VSnap stay NaN.
                if (vsignBound == 0 && hSignBound == 0)
                    return false;

                double dx = 0.0;
                double dy = 0.0;

                // vsignBound picks the selection edge that moved, -1 for its min edge and +1 for
                // its max edge. The product of the signs is -1 for a stationary XMax edge and +1
                // for a stationary XMin edge, so VSnap moves half a gap into the matched bound.
                if (vsignBound != 0)
                {
                    VSnap = vDistSnap + vsignBound * vsignSelBound * mHalfBridgeGap;
                    dx = vDistSnap - (vsignBound == -1 ? newBnd.XMin : newBnd.XMax);
                }

                if (hSignBound != 0)
                {
                    HSnap = hDistSnap + hSignBound * hSignSelBound * mHalfBridgeGap;
                    dy = hDistSnap - (hSignBound == -1 ? newBnd.YMin : newBnd.YMax);
                }

                // PtSnap is the mouse point moved by exactly the offset that lands the chosen
                // selection edges on the matched edges.
                mPtSnap = ptMouse.Move(dx, dy);
                return true;
            }
            /// <summary>
            /// On a sheet the lines run past the sheet size by 200 on each side. Otherwise they are
            /// short lines of ±100 through PtSnap rather than through the VSnap or HSnap values.
            /// </summary>
            public void Draw()
            {
                Lux.Layer = ELayer.Infra;
                if (mFa is Layout l)
                {
                    if (!double.IsNaN(VSnap))
                        Lux.Draw(EDraw.Lines, new Point2(VSnap, -200), new Point2(VSnap, l.SheetSize.Y + 200));
                    if (!double.IsNaN(HSnap))
                        Lux.Draw(EDraw.Lines, new Point2(-200, HSnap), new Point2(l.SheetSize.X + 200, HSnap));
                }
                else
                {
                    if (!double.IsNaN(VSnap))
                        Lux.Draw(EDraw.Lines, new Point2(PtSnap.X, -100), new Point2(PtSnap.X, 100));
                    if (!double.IsNaN(HSnap))
                        Lux.Draw(EDraw.Lines, new Point2(-100, PtSnap.Y), new Point2(100, PtSnap.Y));
                }
            }
            public void MoveSelectionBounds(Vector2 vec)
            {
                mSelectionBound = mSelectionBound.Translated(vec.X, vec.Y);
            }
            /// <summary>
            /// Rebuilt from Empty by union; Rotate calls it because rotation changes the extents,
            /// which a translation cannot account for.
            /// </summary>
            public void RecomputeSelectionBounds(bool commonline)
            {
                mSelectionBound = Bound2d.Empty;
                if (commonline)
                {
                    foreach (FlatArranger.Placement pcmt in mPcmts)
                        mSelectionBound.Union(pcmt.Tech.NestOutline.KWOutlineWithCurves.Xform(pcmt.Xfm).ExactBound);
                }
                else
                {
                    foreach (FlatArranger.Placement pcmt in mPcmts)
                        mSelectionBound.Union(pcmt.GetNestBound().InflatedL(mHalfBridgeGap));
                }
            }
            /// <summary>
            /// Keeps a point on a straight snap segment while nudging it so that edges line up; a
            /// curved segment returns the point unchanged. First pass: for each nearby bound,
            /// shifting horizontally by an X-edge difference (or vertically by a Y-edge difference)
            /// and intersecting that line with the segment gives a candidate. For example, with the
            /// point at (50,20) and XMin values of 48 and 50, the candidate vertical line is x=52.
            /// </summary>
            public Point2 SnapAlongSeg(Segment seg,  Point2  ptOnSeg,  Point2  ptPrev, double fpick,bool commonline)
            {
                if (seg.IsCurved)
                    return ptOnSeg;

                Bound2d newBnd = mSelectionBound.Translated(ptOnSeg.X - ptPrev.X, ptOnSeg.Y - ptPrev.Y);
                double distSnap = fpick;
                Point2 ptSnap = ptOnSeg;
                bool found = false;

                int i = 0, lim = mBounds.Count - 1;
                while (i < lim)
                {
                    Bound2d bnd = mBounds[i];

                    if (bnd.YMin < newBnd.YMax + fpick && bnd.YMax > newBnd.YMin - fpick &&  bnd.XMin < newBnd.XMax + fpick && bnd.XMax > newBnd.XMin - fpick)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            double len = j == 1 ? bnd.XMax - newBnd.XMax : bnd.XMin - newBnd.XMin;

                            if (Math.Abs(len) < distSnap)
                            {
                                Point2 ptSnapSeg = new Point2(ptOnSeg.X + len, ptOnSeg.Y);
                                // A candidate counts only if the intersection lies within the
                                // segment's X and Y ranges as checked by Between.
                                if (Geo.LineXLine(seg.A, seg.B, ptSnapSeg, new Point2(ptSnapSeg.X, ptSnapSeg.Y + 1d), out Point2 dummy) && dummy.X.Between(seg.A.X, seg.B.X) && dummy.Y.Between(seg.A.Y, seg.B.Y))
                                {
                                    distSnap = len;
                                    ptSnap = dummy;
                                    found = true;
                                }
                            }
                        }

                        for (int j = 0; j < 2; j++)
                        {
                            double len = j == 1 ? bnd.YMax - newBnd.YMax : bnd.YMin - newBnd.YMin;

                            if (Math.Abs(len) < distSnap)
                            {
                                Point2 ptSnapSeg = new Point2(ptOnSeg.X , ptOnSeg.Y + len);
                                if (Geo.LineXLine(seg.A, seg.B, ptSnapSeg, new Point2(ptSnapSeg.X + 1d, ptSnapSeg.Y), out Point2 dummy) && dummy.X.Between(seg.A.X, seg.B.X) && dummy.Y.Between(seg.A.Y, seg.B.Y))
                                {
                                    distSnap = len;
                                    ptSnap = dummy;
                                    found = true;
                                }
                            }
                        }
                    }
                    i ++ ;
                }

                // The edge-by-edge pass is skipped when a bound alignment was found or when either
                // side has more than 200 placements.
                if (found || mStationaryPcmts.Length > 200 || mPcmts.Length > 200)
                    return ptSnap;

                //3rd case : Edge by Edge snapping
                List<Segment> stationarySegs = new();

                foreach (FlatArranger.Placement p in mStationaryPcmts)
                {
                    // Common-line mode compares KWOutline edges, otherwise HalfBridgeOutline
                    // edges; the moving side below uses the same choice.
                    Outline outline = commonline ? p.Tech.NestOutline.KWOutline : p.Tech.NestOutline.HalfBridgeOutline;
                    Matrix2 xfm = p.Xfm;

                    foreach (Pline pl in outline.Plines)
                    {
                        foreach (Segment seg0 in pl.Segs)
                        {
                            if (seg0.IsCurved)
                                continue;

                            Segment seg1 = seg0.Xformed(xfm);
                            if (seg1.IsParallelTo(seg))
                                stationarySegs.Add(seg1);
                        }
                    }
                }

                foreach (FlatArranger.Placement selP in mPcmts)
                {
                    Outline outline = commonline ? selP.Tech.NestOutline.KWOutline : selP.Tech.NestOutline.HalfBridgeOutline;
                    // Moving outlines are placed where the trial point would put them: the
                    // placement transform followed by the translation ptOnSeg - ptPrev.
                    Matrix2 xfm = selP.Xfm * Matrix2.Translation(ptOnSeg-ptPrev);

                    foreach (Pline pl in outline.Plines)
                    {
                        foreach (Segment seg0 in pl.Segs)
                        {
                            if (seg0.IsCurved)
                                continue;

                            Segment seg1 = seg0.Xformed(xfm);
                            if (!seg1.IsParallelTo(seg))
                                continue;

                            foreach (Segment stationarySeg in stationarySegs)
                            {
                                Segment ss = stationarySeg;
                                // Only edges on the same line (within 0.001) and running in
                                // opposite directions (slopes differing by π) qualify, which is
                                // how facing edges of adjacent outlines appear.
                                if (!ss.A.DistToLine(seg1.A, seg1.B).IsZero(0.001) || !Math.Abs(ss.Slope - seg1.Slope).EQ(Math.PI, 0.001))
                                    continue;

                                // Tries moving so that seg1.A lands on ss.B, and once that is
                                // accepted, the opposite endpoint pairing is skipped for this
                                // stationary edge.
                                Vector2 v1 = ss.B - seg1.A;
                                double len1 = v1.Length;
                                if (len1 < distSnap)
                                {
                                    Point2 ptTmp = ptOnSeg + v1;

                                    if (ptTmp.X.Between(seg.A.X, seg.B.X) && ptTmp.Y.Between(seg.A.Y, seg.B.Y))
                                    {
                                        ptSnap = ptTmp;
                                        distSnap = len1;
                                        continue;
                                    }
                                }

                                Vector2 vec2 = ss.A - seg1.B;
                                double len2 = vec2.Length;
                                if (len2 < distSnap)
                                {
                                    Point2 ptTmp = ptOnSeg + vec2;
                                    if (ptTmp.X.Between(seg.A.X, seg.B.X) && ptTmp.Y.Between(seg.A.Y, seg.B.Y))
                                    {
                                        ptSnap = ptTmp;
                                        distSnap = len2;
                                    }
                                }
                            }
                        }
                    }
                }

                return ptSnap;
            }
        }
        /// <summary>
        /// One instance per Tech and angle, holding the rotated nest outline and a cache of NFPs
        /// keyed by partner instance. Because getAPart reuses instances, equal parts at equal
        /// angles share cached results.
        /// </summary>
        private class APart
        {
            private Dictionary<APart, IList<Pline>> mNFPMap =  new Dictionary<APart, IList<Pline>>();
            public APart(FlatArranger.Placement pcmt, bool commonline)
            {
                Tech = pcmt.Tech;
                Angle = pcmt.Angle;
                Commonline = commonline;
                NestOutline = Tech.NestOutline.Rotated(Angle);
            }
            public double Angle { get; private init; }
            public bool Commonline { get; private init; }
            public NestOutline NestOutline { get; private init; }
            public IStepCollection Tech { get; private init; }
            /// <summary>
            /// Translates the cached NFP by aPt - bPt, working on clones of the cached plines
            /// rather than the cached plines themselves.
            /// </summary>
            public IEnumerable<Pline> ComputeNFPAgainst(APart A, Point2 aPt, Point2 bPt)
            {
                IList<Pline> tplines = GetNFPAgainst(A);
                Vector2 vec = aPt - bPt;
                return tplines.Select(a => a.Clone().Move(vec.X, vec.Y));
            }
            /// <summary>
            /// Computed once per partner; common-line mode computes on the KW outlines, otherwise
            /// on the whole nest outlines.
            /// </summary>
            private IList<Pline> GetNFPAgainst(APart A)
            {
                if (!mNFPMap.TryGetValue(A, out IList<Pline>? pls))
                    mNFPMap[A] = pls = Commonline ? A.NestOutline.KWOutline.ComputeNFP(NestOutline.KWOutline) : A.NestOutline.ComputeNFP(NestOutline);
                return pls;
            }
        }
        /// <summary>
        /// Pairs a shared APart with a placement position, so NFPs can be cached per shape but
        /// placed per instance.
        /// </summary>
        private class TPart
        {
            public TPart(APart part, Point2 pt)
            {
                Part = part;
                Pt = pt;
            }
            public APart Part { get; private set; }
            public Point2 Pt { get; private set; }

            public IEnumerable<Pline> GetNFPAgainst(TPart A)
            {
                return Part.ComputeNFPAgainst(A.Part, A.Pt, Pt);
            }

            public IEnumerable<Pline> GetNFPAgainst(IEnumerable<Pline> plines)
            {
                var tmpplines = new List<Pline>();
                foreach (var pl in plines)
                {
                    var outline = new Outline(pl);  

                    var nfpOutlines = outline.ComputeNFP(Part.NestOutline.HalfBridgeOutline); //negative space
                    foreach (var nfpOutline in nfpOutlines)
                        tmpplines.Add(nfpOutline.Move(-Pt.X, -Pt.Y)); //translate to where Selection Logical 0 is
                }
                return tmpplines;
            }
        }
        /// <summary>
        /// Splits the children into stationary (A) and selected (B) parts and collects NFPs for
        /// every B against every A, plus the sheet region for a Layout. These become a DwgSnap with
        /// construction snaps off. The work runs on a background task, so mSnap is null until it
        /// finishes and also stays null if the task is cancelled.
        /// </summary>
        private void PrepareNFPSnaps()
        {
            var apartsMap = new Dictionary<IStepCollection, List<APart>>();
            APart getAPart(FlatArranger.Placement pcmt)
            {
                if (!apartsMap.TryGetValue(pcmt.Tech, out var list))
                    apartsMap[pcmt.Tech] = list = new List<APart>();
                // Angles are matched with EQ at its default tolerance, so nearly equal angles
                // share one APart.
                APart p = list.FirstOrDefault(a => a.Angle.EQ(pcmt.Angle));
                if (p == null)
                    list.Add(p = new APart(pcmt, miCommonline));
                return p;
            }

            mSnap = null;

            List<TPart> A = new();  //Initial nestable objects   
            List<TPart> B = new();  //Moving paths -> nfps instead
            //convert to a Enumerable of IStepCollections with NestOutlines defined
            foreach (FlatArranger.Placement pcmt in mFa.Children)
            {
                var pcmts = pcmt.IsSelected ? B : A;
                var apart = getAPart(pcmt);      //items in the same group are not recomputed, NFP among similar items are reused
                pcmts.Add(new TPart(apart, pcmt.Pt));
            }
           
            IList<Pline> nfps = new List<Pline>();
            // Captured now so that moves made while the task runs do not alter the offset used
            // below.
            Point2 ptAnchor = mPt;
            void computeNfpSnaps(CancellationToken ct)
            {
                foreach (var a in A)
                {
                    foreach (var b in B)
                    {
                        if (ct.IsCancellationRequested)
                            return;

                        // Example: with a stationary part at (100,0), a selected part at (40,0)
                        // and the anchor at (50,5), the NFP is moved by (60,0) and then by (50,5),
                        // which places it relative to the current anchor.
                        nfps.AddM(b.GetNFPAgainst(a).Select(x => x.Move(ptAnchor.X, ptAnchor.Y)));
                    }
                }
                // The result of the union replaces the list only when there is more than one pline
                // to merge.
                if (nfps.Count > 1)
                    nfps = nfps.Union();

                if (mFa is Layout sheetLayout)
                {
                    // Curved region plines are discretized at 0.1, combined with the sheet
                    // rectangle inflated by 10, and convexified before the half-bridge NFP of each
                    // selected part is taken.
                    IList<Pline> outlineNest = Convexifier.Convexify(sheetLayout.SheetNestRegion.Select(a => a.HasCurves ? a.DiscretizeP(0.1) : a).SConcat(Pline.MakeRectangle(new Bound2(sheetLayout.SheetSize).InflatedL(10))));

                    foreach (var b in B)
                    {
                        if (ct.IsCancellationRequested)
                            return;

                        nfps.AddM(b.GetNFPAgainst(outlineNest).Select(x => x.Move(ptAnchor.X, ptAnchor.Y)));
                    }
                    if (nfps.Count > 1)
                        nfps = nfps.Union();
                }

                if (ct.IsCancellationRequested)
                    return;

                Drawing2 dwg = new Drawing2();
                foreach (Pline pl in nfps)
                    dwg.Entities.Add(new E2Pline(pl));
                mSnap = new DwgSnap(dwg) { ConstructionSnaps = false };
            }

            // Zero means no id has been requested yet.
            if (_taskId == 0)
                _taskId = BA.GetNewBgrdTaskId();
            BA.BgrdExec(_taskId, computeNfpSnaps, null);
        }

        /// <summary>
        /// Synchronous alternative: the plines of each unselected placement go into a composite
        /// drawing under that placement's transform.
        /// </summary>
        private void PreparePlineSnaps()
        {
            CompositeDrawing sourceDwg = new CompositeDrawing();
            foreach (var pcmt in mFa.Children)
            {
                if (!pcmt.IsSelected)
                {
                    Drawing2 dwg = new Drawing2();
                    foreach (var item in pcmt.Tech.Plines)
                        dwg.Entities.Add(new E2Pline(item.Pline));
                    sourceDwg.Add(dwg, pcmt.Xfm);
                }
            }

            mSnap = new DwgSnap(sourceDwg);
        }
        /// <summary>
        /// Rotates every selected placement about the anchor mPt. The anchor is converted into the
        /// placement's local coordinates before the angle changes, and Pt is then shifted so that
        /// this local point maps back onto the anchor under the new Xfm. Bounds and snaps are
        /// rebuilt afterwards, since both depend on the angles.
        /// </summary>
        private void Rotate(double fAngle)
        {
            Point2 ptRot = mPt;
            
            foreach (FlatArranger.Placement pcmt in mPcmts)
            {
                Point2 newpt = ptRot * pcmt.InvXfm;
                pcmt.Angle += fAngle;
                pcmt.Pt +=  ptRot - newpt * pcmt.Xfm;
            }
            mBSnap.RecomputeSelectionBounds(miCommonline);

            if (miNFPSnaps)
            {
                PrepareNFPSnaps();
            }
            else PreparePlineSnaps();
        }
    }
}
