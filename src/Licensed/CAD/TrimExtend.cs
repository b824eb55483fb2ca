/*
 * Runs interactive trim and extend commands on a 2D drawing. The shared base turns each mouse
 * event into snapped state: the pline or bendline under the cursor, its segment mSeg, that
 * segment's index and the cursor parameter mLie. Extender and Trimmer read that state to draw a
 * preview in DrawMore and, on a click, replace the old entity with rebuilt plines or points and
 * mark an undo step. The boundary plines used for trimming are cached in mBoundary. That cache is
 * dropped on any selection or drawing change and on a Ctrl-click. Extender also keeps state across
 * clicks for Alt-dragging and Shift-joining, and Escape clears it.
 */
namespace Flux;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

internal abstract class TrimExtendBase : DwgWidget
{
    /// <summary>
    /// Cached boundary plines; null means stale, and the list is rebuilt on the next read of
    /// Boundary.
    /// </summary>
    protected List<Pline> mBoundary;

    protected Segment mSeg;

    protected Entity2 mEnt;

    protected E2Pline mE2P;

    protected E2Bendline mE2B;

    /// <summary>
    /// Parameter of the cursor point P0 along mSeg; a value below 0.5 means the cursor is nearer A,
    /// which is what Left tests.
    /// </summary>
    protected double mLie;

    /// <summary>
    /// For an arc, the part of its circle that the arc does not cover, in units of the arc's own
    /// parameter. A quarter arc (span π/2) gives (2π − π/2)/(π/2) = 3, so one full turn is 1 + 3 =
    /// 4 units. It is not updated for straight segments.
    /// </summary>
    protected double mFreeFraction;

    /// <summary>
    /// Position of mSeg in its entity: the segment index in a pline, or the index of the dash's
    /// first point in a bendline; -1 until a match is found.
    /// </summary>
    protected int mIndex = -1;

    public TrimExtendBase(
        Drawing2 dwg,
        EMode mode,
        int prompt,
        int input) : base(dwg, mode, 1, prompt, input)
    {
        NoSnaps = true;
    }

    public override void Attach()
    {
        base.Attach();

        // Any selection or drawing change may alter the boundary set, so both handlers only drop
        // the cache.
        BHub.SelectionChanged += OnSelectionChanged;
        Dwg.Entities.Changed += OnDwgChanged;
    }

    public override void Detach()
    {
        BHub.SelectionChanged -= OnSelectionChanged;
        Dwg.Entities.Changed -= OnDwgChanged;

        base.Detach();
    }

    protected override void OnMouse(
        int phase,
        bool click)
    {
        // Both casts read the same Snap.Entity, and mEnt ends up holding that entity whichever
        // cast succeeds.
        mE2P = (mEnt = Snap.Entity) as E2Pline;
        mE2B = (mEnt = Snap.Entity) as E2Bendline;

        // With nothing under the cursor a click is refused, and the other fields keep their
        // previous values.
        if (mEnt == null)
        {
            if (click)
            {
                RejectClick = true;
            }

            return;
        }

        mSeg = Snap.Segment.Value;

        if (mE2P != null)
        {
            // Snap.Segment is a value, so the index is found by geometric match within 1E-6 rather
            // than by reference.
            mIndex = mE2P.Pline.Segs.ToList().IndexOf(a => a.EQ(mSeg, 1E-6));
        }
        else if (mE2B != null)
        {
            // Bendline points come in pairs, one pair per dash, so only even start indices are
            // tested; a match on the dash Pts[2]–Pts[3] gives mIndex 2.
            mIndex = IntExtensions.Generate(mE2B.Pts.Length).ToList().IndexOf(
                i => i % 2 == 0 && mSeg.EQ(new Segment(mE2B.Pts[i], mE2B.Pts[i + 1]), 1E-6));
        }

        mLie = mSeg.GetLie(P0);

        if (mSeg.IsCurved)
        {
            var span = mSeg.AngularSpan;

            mFreeFraction = (2d * Math.PI - span) / span;
        }

        // A Ctrl-click toggles whether the pline belongs to the boundary instead of editing it,
        // and forces Boundary to be rebuilt.
        if (click && UI.CtrlPressed)
        {
            if (Snap.Entity is E2Pline p)
            {
                p.IsSelected = !p.IsSelected;
                mBoundary = null;
            }

            return;
        }
    }

    void OnDwgChanged(
        object sender,
        AListEventArgs e)
    {
        mBoundary = null;
    }

    void OnSelectionChanged(
        object sender,
        EventArgs e)
    {
        mBoundary = null;
    }

    /// <summary>
    /// Built lazily from the selected plines, or from every pline when none is selected. In that
    /// case the edited pline is included, which is why ExtendToPline skips mSeg itself.
    /// </summary>
    protected List<Pline> Boundary
    {
        get
        {
            if (mBoundary == null)
            {
                mBoundary = Dwg.E2Plines.Where(a => a.IsSelected).Select(a => a.Pline).ToList();

                if (mBoundary.Count == 0)
                {
                    mBoundary = Dwg.E2Plines.Select(a => a.Pline).ToList();
                }
            }

            return mBoundary;
        }
    }
}

internal sealed partial class Extender : TrimExtendBase
{
    const double MinExtend = 1E-2d;

    /// <summary>
    /// True between an Alt-click on a pline segment and the next click, which commits the dragged
    /// segment.
    /// </summary>
    bool mDragging;

    /// <summary>
    /// First pick of a Shift join (pline, segment, segment index, cursor parameter), held until the
    /// second Shift-click.
    /// </summary>
    Tuple<E2Pline, Segment, int, double> mJoin;

    public Extender(
        Drawing2 dwg) : base(dwg, EMode.Extend, 2523, 2524)
    {
        KeyboardMouseTandem = true;
    }

    protected override void Completed()
    {
    }

    protected override void OnMouse(
        int phase,
        bool click)
    {
        // While dragging, the base snap update is skipped, so mSeg, mIndex and mE2P stay on the
        // segment picked when the drag began.
        if (mDragging)
        {
            if (click)
            {
                FinishDragging();
            }

            return;
        }

        base.OnMouse(phase, click);

        // Modifiers pick the action: Shift joins over two clicks, Alt starts a drag, and no
        // modifier extends at once; Ctrl was already handled in the base.
        if (click &&
            !UI.CtrlPressed)
        {
            if (UI.ShiftPressed)
            {
                if (mE2P != null)
                {
                    if (mJoin == null)
                    {
                        mJoin = Tuple.Create(mE2P, mSeg, mIndex, mLie);
                    }
                    else
                    {
                        FinishJoining();
                    }
                }
                else
                {
                    RejectClick = true;
                }
            }
            else
            {
                // Any click without Shift abandons a pending join.
                mJoin = null;

                if (UI.AltPressed)
                {
                    if (mE2P != null)
                    {
                        mDragging = true;
                    }
                    else
                    {
                        RejectClick = true;
                    }
                }
                else
                {
                    FinishExtending();
                }
            }
        }
    }

    protected override void DrawMore()
    {
        // pt stays Nil unless a builder sets it, and only then is it marked as a node.
        var pt = Point2.Nil;

        Pline poll = null;
        Pline pol2 = null;

        if (mDragging)
        {
            poll = MakeDragSegment(out pt).ToPline();
        }
        else if (UI.ShiftPressed)
        {
            if (mJoin != null)
            {
                var jsegs = MakeJoinSegments(out pt);

                if (jsegs != null)
                {
                    poll = jsegs[0].ToPline();
                    pol2 = jsegs[1].ToPline();
                }
            }
        }
        else if (!UI.CtrlPressed &&
            !UI.AltPressed)
        {
            Segment? segNew;

            segNew = MakeExtendSegment(out pt);

            if (segNew.HasValue)
            {
                poll = segNew.Value.ToPline();
            }
        }

        if (poll != null)
        {
            Lux.DrawPline(poll);
        }

        if (pol2 != null)
        {
            Lux.DrawPline(pol2);
        }

        if (!pt.IsNil)
        {
            Lux.Draw(EDraw.Nodes, new[] { pt });
        }
    }

    protected internal override void PanelKeyPressed(
        Key key)
    {
        base.PanelKeyPressed(key);

        // Escape cancels both multi-click operations.
        if (key == Key.Escape)
        {
            mDragging = false;
            mJoin = null;
        }
    }

    /// <summary>
    /// Tightens bestLie toward the nearest stopping place on pline beyond the chosen end of mSeg,
    /// measured in mSeg's parameter. The caller supplies the starting bestLie and lieDelta.
    /// </summary>
    void ExtendToPline(
        Pline pline,
        ref double bestLie,
        double lieDelta)
    {
        foreach (var seg in pline.Segs)
        {
            if (seg.EQ(mSeg, 1E-6))
            {
                continue;
            }

            var inters = seg.GetIntersections(mSeg, true, false, true);

            // With no crossing, only a collinear segment lying wholly off mSeg can stop the
            // extension, at its endpoint facing the extended end. For example, if the end sits at
            // lie -0.5 of seg, seg.A is used.
            if (inters == null)
            {
                if (!seg.IsExtensionOf(mSeg))
                {
                    continue;
                }

                var lieA = seg.GetLie(mSeg.A);
                var lieB = seg.GetLie(mSeg.B);

                // Collinear segments that overlap mSeg give no target.
                if (lieA.Between(0d, 1d) ||
                    lieB.Between(0d, 1d))
                {
                    continue;
                }

                var lieClosest =
                    Left ?
                    lieA :
                    lieB;

                inters = new[] { lieClosest < 0d ? seg.A : seg.B };
            }

            foreach (var pt in inters)
            {
                var lieThis = mSeg.GetLie(pt);

                // Hits on the segment itself, or within lieDelta of its ends, are ignored, so an
                // extension always reaches beyond lieDelta.
                if (lieThis >= -lieDelta &&
                    lieThis <= 1d + lieDelta)
                {
                    continue;
                }

                // On an arc, a hit on the wrong half is moved one full turn so it lies beyond the
                // end being extended. For a quarter arc extended at A, a hit at 2 becomes 2 − 4 =
                // −2.
                if (mSeg.IsCurved)
                {
                    if (Left && lieThis > 5E-1d)
                    {
                        lieThis -= 1d + mFreeFraction;
                    }
                    else if (!Left && lieThis <= 5E-1d)
                    {
                        lieThis += 1d + mFreeFraction;
                    }
                }

                // A hit is kept only if it is on the cursor's side and closer than bestLie: the
                // largest value below 0.5 when Left, otherwise the smallest at or above 0.5.
                if (lieThis < 5E-1d == mLie < 5E-1d &&
                    mLie < 5E-1d == lieThis > bestLie)
                {
                    bestLie = lieThis;
                }
            }
        }

        // A bendline dash may not grow past the near point of its neighbouring dash, so bestLie is
        // clamped to that point's parameter; outermost dashes have no neighbour on their outer
        // side.
        if (mE2B != null)
        {
            var pts = mE2B.Pts;

            if (Left)
            {
                if (mIndex > 0)
                {
                    bestLie = Math.Max(bestLie, mSeg.GetLie(pts[mIndex - 1]));
                }
            }
            else
            {
                if (mIndex < pts.Length - 2)
                {
                    bestLie = Math.Min(bestLie, mSeg.GetLie(pts[mIndex + 2]));
                }
            }
        }
    }

    void FinishDragging()
    {
        // The PropMemo scope holds Dwg.CurrentLayer at the dragged pline's layer while the pieces
        // are added; the undo mark follows the scope.
        using (new PropMemo(
            Dwg,
            nameof(Drawing2.CurrentLayer),
            mE2P.Layer))
        {
            var segNew = MakeDragSegment(out _);
            // SegReplaced returns the pline with segment mIndex swapped for the dragged one, as a
            // collection; the original is removed and every returned pline is added.
            var polls = mE2P.Pline.SegReplaced(mIndex, segNew);

            Dwg.Entities.Remove(mEnt);

            foreach (var poll in polls)
            {
                Dwg.Add(poll);
            }

            mDragging = false;
        }

        Undo.Mark(Mode.XL());
    }

    void FinishExtending()
    {
        var isNew = MakeExtendSegment(out var pt);

        // With no extension found nothing changes and no undo step is marked.
        if (isNew.HasValue)
        {
            using (new PropMemo(
                Dwg,
                nameof(Drawing2.CurrentLayer),
                mEnt.Layer))
            {
                if (mE2P != null)
                {
                    var polls = mE2P.Pline.SegReplaced(mIndex, isNew.Value);

                    Dwg.Entities.Remove(mEnt);

                    foreach (var poll in polls)
                    {
                        Dwg.Add(poll);
                    }
                }

                if (mE2B != null)
                {
                    // If the rebuilt point list is blank, the bendline is only removed; otherwise
                    // a clone carrying the new points replaces it.
                    var pts =
                        GetBendlinePoints(pt);

                    Dwg.Entities.Remove(mE2B);

                    if (!pts.IsBlank())
                    {
                        var a2b = BA.Clone(mE2B);
                        a2b.Pts = pts.ToArray();
                        Dwg.Entities.Add(a2b);
                    }
                }
            }

            Undo.Mark(Mode.XL());
        }
    }

    /// <summary>
    /// Works in parameters along segW, the line from the first to the last point. lies holds every
    /// point's parameter plus pt's, sorted. For dashes 0–0.2, 0.4–0.6 and 0.8–1 with the middle one
    /// extended Left to 0.3: lies is [0,0.2,0.3,0.4,0.6,0.8,1], i = 2, j = 4, and the result is
    /// [0,0.2,0.3,0.6,0.8,1].
    /// </summary>
    Point2[] GetBendlinePoints(
        Point2 pt)
    {
        var allPts = mE2B.Pts;
        var newPts = new List<Point2>();
        var segW = new Segment(allPts[0], allPts.Last());

        var lie = segW.GetLie(pt);

        var lies =
            allPts.Select(segW.GetLie).ToList();

        lies.Add(lie);
        lies.Sort();

        Predicate<double> lieEQ = l => l.EQ(lie);

        var off = Offset < 0d;
        // outs chooses the branch below; it equals Left, inverted when Offset is negative.
        var outs = Left ^ off;

        // A negative Offset shorter than the dash moves an end inward. pt replaces the point just
        // after it in lies when outs is true, or the point just before it otherwise.
        if (off && Math.Abs(Offset) < mSeg.Length)
        {
            var i = lies.IndexOf(lieEQ);

            if (outs)
            {
                newPts.AddRange(allPts.Take(i));
                newPts.Add(pt);
                newPts.AddRange(allPts.Skip(i + 1));
            }
            else
            {
                newPts.AddRange(allPts.Take(i - 1));
                newPts.Add(pt);
                newPts.AddRange(allPts.Skip(i));
            }
        }
        else if (outs)
        {
            var i = lies.IndexOf(lieEQ);
            // An even index means pt falls in a gap and becomes the dash's new start. If pt equals
            // the previous dash's end, the first match is odd and the dashes merge: pt at 0.2 in
            // the example gives [0,0.6,0.8,1].
            var odd = i % 2 == 0;
            var end = mSeg.B;
            var j = lies.IndexOf(segW.GetLie(end));

            if (off)
            {
                end = mSeg.A;
            }

            newPts.AddRange(allPts.Take(i));

            if (odd)
            {
                newPts.Add(pt);
            }

            newPts.Add(end);
            newPts.AddRange(allPts.Skip(j));
        }
        else
        {
            // This is the mirror case toward the far end. LastIndexOf makes a pt equal to the next
            // dash's start merge the dashes. Extending the middle dash to 0.7 gives i = 4, j = 2
            // and [0,0.2,0.4,0.7,0.8,1].
            var i = lies.LastIndexOf(lieEQ);
            var odd = i % 2 == 0;
            var end = mSeg.A;
            var j = lies.IndexOf(segW.GetLie(end));

            if (off)
            {
                end = mSeg.B;
            }

            newPts.AddRange(allPts.Take(j));
            newPts.Add(end);

            if (odd)
            {
                newPts.Add(pt);
            }

            newPts.AddRange(allPts.Skip(i));
        }

        // Pairs are walked from the end, dropping any dash whose two points coincide.
        for (var k = newPts.Count - 2; k >= 0; k -= 2)
        {
            if (newPts[k].EQ(newPts[k + 1]))
            {
                newPts.RemoveAt(k + 1);
                newPts.RemoveAt(k);
            }
        }

        return newPts.ToArray();
    }

    /// <summary>
    /// Replaces both picked segments with the two segments from MakeJoinSegments. mJoin is cleared
    /// afterwards whether or not a join was possible.
    /// </summary>
    void FinishJoining()
    {
        var segs = MakeJoinSegments(out var pt);

        if (segs != null)
        {
            using (new PropMemo(
                Dwg,
                nameof(Drawing2.CurrentLayer),
                mE2P.Layer))
            {
                // For a single pline, lie1 and lie2 hold segment indices. With 6 segments and
                // picks 1 and 4, the slices cover segment 0, segments 2–3 and segment 5, and the
                // two new segments are added as separate plines.
                if (mJoin.Item1 == mE2P)
                {
                    var pol0 = mE2P.Pline;
                    var lie1 = mJoin.Item3;
                    var lie2 = mIndex;

                    BA.Sort(ref lie1, ref lie2);

                    List<Pline> polls = new();

                    if (lie1 > 0)
                    {
                        polls.Add(pol0.Slice(0d, lie1, false, true, false));
                    }

                    if (lie2 > lie1)
                    {
                        polls.Add(pol0.Slice(lie1 + 1d, lie2, false, true, false));
                    }

                    if (lie2 < pol0.Count - 1)
                    {
                        polls.Add(pol0.Slice(lie2 + 1d, pol0.Count, false, true, false));
                    }

                    polls.Add(segs[0].ToPline());
                    polls.Add(segs[1].ToPline());

                    Dwg.Entities.Remove(mE2P);

                    foreach (var poll in polls)
                    {
                        Dwg.Add(poll);
                    }
                }
                else
                {
                    // For two different plines, each has its picked segment replaced in place, and
                    // both originals are removed together.
                    var polls = new List<Pline>();
                    var ents = new List<E2Pline>();

                    var pE2P = mJoin.Item1;

                    ents.Add(pE2P);
                    ents.Add(mE2P);

                    polls.AddRange(pE2P.Pline.SegReplaced(mJoin.Item3, segs[0]));
                    polls.AddRange(mE2P.Pline.SegReplaced(mIndex, segs[1]));

                    LinqExtensions.RemoveRange<Entity2>(Dwg.Entities, ents);

                    foreach(var poll in polls)
                    {
                        Dwg.Add(poll);
                    }
                }
            }

            Undo.Mark(Mode.XL());
        }

        mJoin = null;
    }

    /// <summary>
    /// A cursor in the first half of the segment selects the A end.
    /// </summary>
    bool Left => mLie < 5E-1d;

    /// <summary>
    /// The first typed argument; its sign selects the branches in GetBendlinePoints.
    /// </summary>
    double Offset => Arg[0];
}

internal class Trimmer : TrimExtendBase
{
    public Trimmer(
        Drawing2 dwg) : base(dwg, EMode.Trim, 3539, 0)
    {
    }

    protected override void Completed()
    {
    }

    /// <summary>
    /// The preview shows nothing with Ctrl, the whole entity with Alt since it will be deleted, and
    /// otherwise the piece to be cut with its end nodes.
    /// </summary>
    protected override void DrawMore()
    {
        if (UI.CtrlPressed)
        {
            return;
        }

        if (UI.AltPressed)
        {
            if (mE2P != null)
            {
                Lux.DrawPline(mE2P.Pline);
            }

            if (mE2B != null)
            {
                Lux.Draw(EDraw.Line,
                    new[] { mE2B.Pts[0], mE2B.Pts.Last() });
            }
        }
        else
        {
            var lies = GetTrimLies();

            if (lies != null)
            {
                var ptA = mSeg.GetPointAt(lies[0]);
                var ptB = mSeg.GetPointAt(lies[1]);

                // The removed piece is rebuilt on mSeg's center and direction. Equal ends mean it
                // goes all the way round, so mSeg's circle flag is copied.
                var segN = new Segment(ptA, mSeg.Center, ptB, mSeg.IsCCW);

                if (ptA.EQ(ptB))
                {
                    segN.SetCircle(mSeg.IsCircle);
                }

                Lux.DrawPline(segN.ToPline());

                Lux.Draw(EDraw.Nodes, new[] { ptA, ptB });
            }
        }
    }

    protected override void OnMouse(
        int phase,
        bool click)
    {
        base.OnMouse(phase, click);

        if (click)
        {
            if (UI.AltPressed)
            {
                // An Alt-click deletes the whole snapped entity.
                if (mEnt != null)
                {
                    Dwg.Entities.Remove(mEnt);
                }

                return;
            }
            else if (!UI.CtrlPressed)
            {
                var lies = GetTrimLies();

                if (lies != null)
                {
                    if (mE2P != null)
                    {
                        // Pline parameters are segment index plus fraction, so trimming 0.25–0.75
                        // of segment 2 removes 2.25–2.75.
                        var lieA = lies[0] + mIndex;
                        var lieB = lies[1] + mIndex;
                        Pline pol1 = null;
                        Pline pol2 = null;
                        var pol0 = mE2P.Pline;

                        // Here the only piece kept is mSeg running from lies[1] round to lies[0],
                        // as a single-segment pline.
                        if (lieB < lieA) // Cut in middle.
                        {
                            pol1 = new Segment(mSeg.GetPointAt(lies[1]), mSeg.Center, mSeg.GetPointAt(lies[0]), mSeg.IsCCW).ToPline();
                        }
                        else
                        {
                            // The part before lieA is kept unless the cut starts at the pline's
                            // start, and the part after lieB unless the cut ends at its end.
                            if (!lieA.IsZero())
                            {
                                pol1 = pol0.Slice(0d, lieA, false, true, false);
                            }

                            if (!lieB.EQ(pol0.Count))
                            {
                                pol2 = pol0.Slice(lieB, pol0.Count, false, true, false);
                            }

                            // If the two kept pieces join within 1E-3, they become one pline and
                            // pol2 is dropped.
                            if (pol1 != null &&
                                pol2 != null)
                            {
                                if (pol1.TryAppend(pol2, 0.0, 1E-3))
                                {
                                    pol2 = null;
                                }
                            }
                        }

                        Dwg.Entities.Remove(mE2P);

                        Dwg.Add(pol1);
                        Dwg.Add(pol2);
                    }
                    else if (mE2B != null)
                    {
                        // Dash [0,10] trimmed at 0.3–0.6 becomes [0,3,6,10], two dashes. Trimmed
                        // at 0–1, both points go and the now empty bendline is deselected and
                        // removed.
                        var seg = new Segment(mE2B.Pts[mIndex], mE2B.Pts[mIndex + 1]);
                        var list = mE2B.Pts.ToList();
                        var ptA = seg.GetPointAt(lies[0]);
                        var ptB = seg.GetPointAt(lies[1]);

                        // ptB is handled first, so inserting ptA at mIndex+1 afterwards still
                        // places it before ptB.
                        if (ptB.EQ(list[mIndex + 1]))
                        {
                            list.RemoveAt(mIndex + 1);
                        }
                        else
                        {
                            list.Insert(mIndex + 1, ptB);
                        }

                        if (ptA.EQ(list[mIndex]))
                        {
                            list.RemoveAt(mIndex);
                        }
                        else
                        {
                            list.Insert(mIndex + 1, ptA);
                        }

                        if (list.Count == 0)
                        {
                            Glob.Select(null);

                            Dwg.Entities.Remove(mE2B);
                        }
                        else
                        {
                            mE2B.Pts = list.ToArray();
                        }
                    }
                }
            }

            Undo.Mark(Mode.XL());
        }
    }

    /// <summary>
    /// Returns the start and end parameters on mSeg of the piece to remove, or null when no pline
    /// or bendline is snapped. With Shift the whole segment is removed; otherwise the piece around
    /// mLie is bounded by crossings with Boundary.
    /// </summary>
    double[] GetTrimLies()
    {
        if (mE2P == null &&
            mE2B == null)
        {
            return null;
        }

        if (UI.ShiftPressed)
        {
            return new[] { 0d, 1d };
        }

        return
            mSeg.GetTrimLies(
                mLie,
                Boundary);
    }
}
