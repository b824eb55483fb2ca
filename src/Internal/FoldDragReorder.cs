/*
 * Lets the user drag one fold box, or a run of sections that share a first letter, sideways in the
 * row of fold boxes, then retools to the new order. The constructor picks the dragged ops and
 * lifts their boxes. Each Next event moves them with the mouse and sets DropPos, which rebuilds
 * the order in mSeq and slides the other boxes into their new slots. Finish puts the boxes back
 * and calls UpdateSequence only if mSeq changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flux.Internal
{
    /// Drag interpreter for reordering fold steps on the Holding Fixture page
    internal class FoldDragReorder : MouseDragger
    {
        // Variables for drag instance
        private List<int> mDrag = new List<int>(); // Op indices of folds being dragged
        private int mDropPos;
        private List<int> mSeq = new List<int>(); // Current sequence for the eventual Retool call
        /// <summary>
        /// Holds one transform per fold box, in mFoldBoxes order, so both lists are indexed by an
        /// op's SeqNo.
        /// </summary>
        private List<TranslateTransform> mTransform = new List<TranslateTransform>();
        private FoldNavigator mNav;
        private FoldTech mTech;
        private List<Border> mFoldBoxes;
        private bool mMultiSection;
        private double mdx;

        public FoldDragReorder(FoldNavigator nav, List<Border> foldBoxes, int nDrag, double cxBox) : base(nav)
        {
            mNav = nav;
            nav.Focus();
            mTech = nav.Tech;
            mFoldBoxes = foldBoxes;
            mdx = cxBox;

            foreach (Border e in mFoldBoxes)
            {
                var transform = new TranslateTransform(0, 0);
                e.RenderTransform = transform;
                mTransform.Add(transform);
                Panel.SetZIndex(e, 0);
            }

            FoldOp op = mNav.Tech.Ops[nDrag];
            FoldSection sec = op.Section;
            var a = mNav.Tech.Sections.ToList();

            // multi-section drag: uses section name only (i.e. first digit of section name (R1, R2) is irrelevant) and must be contiguous (no sorting)
            var b = a.Where(x => x.Name[0] == sec.Name[0]).ToList();

            // single-section drag or multi-section drag that has just one section
            if (a.Count == 1)
            {
                // With a single section there is nothing to reorder it against, so the drag is
                // cancelled.
                Abort = true;
                return;
            }

            int span;
            // The drag falls back to sec alone unless sec heads its letter group, the group has no
            // gaps in the section list, and some section has another letter. For example, with
            // R1,L1,R2 and sec=R1, span is 2 but b.Count-1 is 1, so only R1 moves.
            bool c1 = sec != b[0] || // we are not at the head side, the left side
                      (span = a.IndexOf(b.Last()) - a.IndexOf(b[0])) !=
                      b.Count - 1 || // there are an unbroken number of same-named sections after the head
                      b.Count == a.Count; // all sections have the same name
            if (c1)
            {
                b.Clear(); // drop what we have and cause code below to walk left (if not movedTogether), or look at current section only (if movedTogether)
                b.Add(sec);
            }

            mMultiSection = b.Count > 1;
            // Boxes of the chosen ops are raised 4 units, drawn on top and dimmed. mDrag holds
            // their SeqNo values in Ops order, and later code treats its first and last entries as
            // the ends of the dragged run.
            foreach (FoldOp fold in mNav.Tech.Ops)
                if (b.Contains(fold.Section))
                {
                    Border e1 = mFoldBoxes[fold.SeqNo];
                    mTransform[fold.SeqNo].Y = 4;
                    Panel.SetZIndex(e1, 1);
                    e1.Opacity = 0.6;
                    mDrag.Add(fold.SeqNo);
                }

            for (var i = 0; i < mTech.Ops.Count; i++)
                mSeq.Add(i);
        }


        protected override void Action(EAct act)
        {
            switch (act)
            {
                case EAct.Init:
                    return;

                case EAct.Clear:
                    mFoldBoxes.ForEach(a => a.RenderTransform = null);
                    mFoldBoxes.ForEach(a => a.Opacity = 1);
                    break;

                case EAct.Finish:
                    Action(EAct.Clear);
                    bool same = true;
                    // The retool is skipped when every slot still holds its own index.
                    for (var i = 0; i < mSeq.Count; i++)
                        if (mSeq[i] != i)
                        {
                            same = false;
                            break;
                        }

                    if (!same)
                        UpdateSequence();
                    break;

                case EAct.Next:
                    foreach (int n in mDrag)
                        mTransform[n].X = Pt.X - Anchor.X;
                    // mx is the dragged run's centre in pixels, less half a slot, and adding 0.5
                    // before truncating rounds it to a slot. For example, with mDrag=[2,3], width
                    // 50 and no offset: mx=125, 125/50+0.5=3, which falls inside the run and
                    // changes nothing.
                    double mx = (mDrag[0] + mDrag.Count / 2.0) * mdx + Pt.X - Anchor.X - mdx / 2;
                    DropPos = ((int) (mx / mdx + 0.5)).Clamp(0, mFoldBoxes.Count - 1);
                    break;
            }
        }

        private int DropPos
        {
            set
            {
                if (mDropPos == value)
                    return;

                int drop = mDropPos = value;

                List<int> seq = new List<int>();
                // When dropping left, drop is moved left until it no longer splits ops that
                // Together joins. The dragged ops then follow ops 0..drop-1.
                if (drop < mDrag[0])
                {
                    while (drop > 0 && Together(drop - 1, drop))
                        drop--;
                    for (int i = 0; i < drop; i++)
                        seq.Add(i);
                    seq.AddRange(mDrag);
                }
                else if (drop > mDrag.Final())
                {
                    // When dropping right, the ops up to drop come first, minus the dragged ones.
                    // The final loop then appends the missing indices in ascending order, so the
                    // dragged run lands right after drop. For example, with 5 ops, mDrag=[1] and
                    // drop=3, the order is 0,2,3,1,4.
                    while (drop < mTech.Ops.Count - 1 && Together(drop, drop + 1))
                        drop++;
                    for (var i = 0; i <= drop; i++)
                        if (!mDrag.Contains(i))
                            seq.Add(i);
                }

                for (var i = 0; i < mTech.Ops.Count; i++)
                    if (!seq.Contains(i))
                        seq.Add(i);

                if (seq.EQ(mSeq))
                    return;

                // Each box that is not being dragged shifts by its change of slot, in box widths.
                for (var i = 0; i < seq.Count; i++)
                {
                    int n = seq[i];
                    if (!mDrag.Contains(n))
                        mTransform[n].X = (i - n) * mdx;
                }

                mSeq = seq;
            }
        }

        private bool Together(int nOp0, int nOp1)
        {
            FoldOp op0 = mTech.Ops[nOp0];
            FoldOp op1 = mTech.Ops[nOp1];
            if (op0.Section == op1.Section)
                return true;
            if (mMultiSection && op0.Section.Name[0] == op1.Section.Name[0])
                return true;
            return false;
        }

        private void UpdateSequence()
        {
            FoldSeqRequest req = new FoldSeqRequest();
            // Each section is listed once, in the order its first op appears in mSeq, so only
            // section order reaches Retool.
            HashSet<FoldSection> foldToSide = new HashSet<FoldSection>();
            foreach (int n in mSeq)
            {
                FoldSection sec = mTech.Ops[n].Section;
                if (foldToSide.Add(sec))
                    req.Sides.Add(new FoldSeqRequest.Side(sec));
            }

            using (new Hourglass())
            {
                FTooler.Retool(mTech, req, EDoFlags.None);
            }
        }
    }
}
