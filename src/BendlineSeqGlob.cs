/*
 * Lets the user set the order in which a drawing's bendlines are bent by clicking them one after
 * another. The constructor turns the bendlines' stored sequence numbers into mSeq, a list of spans
 * with one span per number, and mDone counts how many leading spans the user has confirmed. Each
 * click moves the nearest unconfirmed bendline, plus groupable partners when Grouped is on, into a
 * new span at index mDone. UpdateDisplay then renumbers every bendline from its span index and
 * finishes the sequence once all spans are confirmed. Undo and Reset only move mDone back and
 * leave the span order as it is.
 */
#region

#region

using System.Collections.Generic;
using System.Linq;

#endregion

#endregion

namespace Flux
{
  /// <summary>
  ///   Glob to handle Bendline sequencing
  /// </summary>
  internal class BendlineSeqGlob : Glob
  {
    public BendlineSeqGlob(BendlineSeqProxy proxy) : base(proxy)
    {
      mDwg = proxy.Dwg;
      {
        // assign available seq numbers to edges
        var bends = mDwg.Bendlines.OrderBy(a => a.SeqNo).ToList();
        // If any bendline has no sequence number yet, the whole set is renumbered 1..n in its
        // sorted order, e.g. numbers {0,0,2} become {1,2,3}.
        if (bends.Any(a => a.SeqNo == 0))
          for (var s = 0; s < bends.Count; s++)
            bends[s].SeqNo = (short) (s + 1);
        // edgehash keeps each bendline in one span only; a second bendline with an already seen
        // number yields an empty span, which UpdateDisplay removes.
        var edgehash = new HashSet<E2Bendline>();
        foreach (var edge in bends)
        {
          var span = new List<E2Bendline>();
          foreach (var cand in bends.Where(a => a.SeqNo == edge.SeqNo))
            if (edgehash.Add(cand))
              span.Add(cand);
          mSeq.Add(span);
        }
      }
      var seq = new List<List<E2Bendline>>();
      // Spans are ordered by the number of their first bendline, with empty spans sorting as 0.
      seq.AddRange(mSeq.OrderBy(a => a.Count == 0 ? 0 : a[0].SeqNo));
      mSeq = seq;
      UpdateDisplay();
    }

    public override void GetUI(List<GElement> set)
    {
      CheckBox(EGTag.GatherGrouped, "Grouped", 381);
      Button(EGTag.UndoSeq, UndoSeq, 367);
      Button(EGTag.ResetSeq, ResetSeq, 368);
      Button(EGTag.FinishSeq, FinishSeq, 369);
    }

    protected override void OnAttach()
    {
      GLMouse.Register(OnMouseClick, EMouse.Edit);
    }

    protected override void OnDetach()
    {
      GLMouse.Unregister(OnMouseClick);
      mDwg.Bendlines.ForEach(a =>
      {
        a.SeqDisplay = null;
      });
      // An undo mark is only set if a click, undo or reset changed the sequence while this glob
      // was attached.
      if (mChanged)
        Undo.Mark(4896.XL());
    }

    private void FinishSeq()
    {
      BHub.PostClearSelection();
      mDwg.AreBendsSequenced = true;
      FX.Out(EOut.Happy, 370);
    }

    private bool Grouped
    {
      get => mGrouped;
      set => mGrouped = value;
    }

    /// <summary>
    /// Static, so the grouped choice carries over to later sequencing sessions.
    /// </summary>
    private static bool mGrouped = true;

    private void OnMouseClick(EMouse evt)
    {
      if (evt == EMouse.LeftDown)
      {
        var pt = GLMouse.Pos2D;
        var target =
          mDwg.Bendlines.MinBy(a => a.DistTo(pt));
        // Only bendlines within twice the pick box that are not in a confirmed span (SeqNo >
        // mDone) react to the click.
        if (target.DistTo(pt) < FX.PickBoxF * 2 && target.SeqNo > mDone)
        {
          // if user is ctrl-clicking, move target to the last sequenced group
          if (UI.CtrlPressed && mDone > 0 && target.CanGroupWith(mSeq[mDone - 1][0]))
          {
            // SeqNo is 1-based and was set from the span index by UpdateDisplay, so SeqNo - 1
            // addresses the span that currently holds the bendline.
            mSeq[target.SeqNo - 1].Remove(target);
            mSeq[mDone - 1].Add(target);
            mDwg.AreBendsSequenced = false;
            UpdateDisplay();
            GLMouse.Handled = true;
            return;
          }
          List<E2Bendline> span = [];
          mSeq[target.SeqNo - 1].Remove(target);
          span.Add(target);
          if (mGrouped)
            foreach (var each in mDwg.Bendlines)
              if (each.SeqNo > mDone && each.CanGroupWith(target))
              {
                mSeq[each.SeqNo - 1].Remove(each);
                span.Add(each);
              }
          // The new span goes right after the confirmed ones, e.g. with mDone = 2 it becomes index
          // 2 and shows as number 3; spans emptied by the removals are dropped in UpdateDisplay.
          mSeq.Insert(mDone, span);
          mDone++;
          mDwg.AreBendsSequenced = false;
          UpdateDisplay();
          mChanged = true;
        }
      }
      GLMouse.Handled = true;
    }

    private void ResetSeq()
    {
      mDone = 0;
      mDwg.AreBendsSequenced = false;
      UpdateDisplay();
      mChanged = true;
    }

    private void UndoSeq()
    {
      if (mDone > 0)
      {
        mDone--;
        mDwg.AreBendsSequenced = false;
        UpdateDisplay();
      }
      mChanged = true;
    }

    private void UpdateDisplay()
    {
      //remove empty spans
      mSeq.RemoveIf(a => a.Count == 0);
      for (var s = 0; s < mSeq.Count; s++)
      {
        var span = mSeq[s];
        for (var t = 0; t < span.Count; t++)
        {
          var disp = new E2Bendline.SeqDisplayInfo
          {
            SeqNo = s + 1,
            Suffix = (char) 0,
            Done = s < mDone
          };
          if (span.Count > 1)
            disp.Suffix = (char) (97 + t);
          span[t].SeqNo = (short) (s + 1);
          span[t].SeqDisplay = disp;
        }
      }
      // Once every span is confirmed the sequence is marked finished automatically, which also
      // happens when there are no bendlines at all.
      if (mSeq.Count == mDone)
        FinishSeq();
    }

    private bool mChanged;

    private readonly Drawing2 mDwg;

    private int mDone;

    // List of lists of bendlines
    private List<List<E2Bendline>> mSeq = [];
  }
}
