/*
 * Moves a group of report items on a WPF canvas. Items whose envelope is in the group are added to
 * it. During the drag, the group's combined bound is snapped by the view, and only the canvas
 * positions are shifted. Cancel moves them back, and Finish writes the offset into each item's
 * bound. The view's sizing is switched off for the drag and restored on Cancel or Finish.
 */
using System.Windows;
using System.Windows.Controls;
namespace Flux.Internal;

class RItemDragger : MouseDragger
{
    readonly ReportView mView;
    readonly List<RItemVM> mData;
    readonly List<Bound2> mBounds;
    readonly List<FrameworkElement> mElems;
    readonly List<Point> mElemPos;
    readonly Bound2 mBound;
    RItemVM mSizing;
    
    public RItemDragger(ReportView view, IEnumerable<RItemVM> datas) : base(view)
    {
        mView = view;
        mData = datas.ToList();
        // Pulls in any item whose envelope is already in the group, including items added earlier
        // in this same pass.
        foreach (var vm in view.Data)
        {
            if (mData.Contains(vm) || vm.Item.Envelope == null)
                continue; 
            if (mData.Any(a => a.Item == vm.Item.Envelope))
                mData.Add(vm);
        }
        mBounds = mData.Select(a => a.Item.Bound).ToList();
        mBound = new Bound2(mBounds);
        mSizing = mView.Sizing;
        mView.Sizing = null; // Disable any sizing operation during selection operation
        
        mElems = mData.SelectMany(a => a.UIElems.Concat(a.Overlay)).ToList();
        // Start positions are saved so that every Shift is absolute from the original layout.
        mElemPos = mElems.Select(a => new Point(Canvas.GetLeft(a), Canvas.GetTop(a))).ToList();
    }

    protected override void Action(EAct act)
    {
        var dv = Pt - Anchor;
        var bnd = mBound.Translated(dv.X, dv.Y);
        var bndSnapped = mView.GetMoveSnaps(bnd);
        // The offset is taken from the snapped bound's minimum corner. For example, a raw move of
        // 13 that snaps the XMin from 100 to 110 gives dv.X = 10.
        dv = new Vector(bndSnapped.XMin-mBound.XMin, bndSnapped.YMin-mBound.YMin);
        switch (act)
        {
            case EAct.Delta: 
                Shift(dv);
                return;
            case EAct.Cancel:
                // A zero shift puts every element back at its saved start position.
                Shift(new Vector(0, 0));
                break;
            case EAct.Finish:
                foreach (var vm in mData)
                    vm.Item.Bound = vm.Item.Bound.Translated(dv.X, dv.Y);
                break;
            default:
                return;
        }
        mView.EraseSnaps();
        mView.Sizing = mSizing;
    }

    void Shift(Vector shift)
    {
        for (int idx = mElems.Count - 1; idx >= 0; --idx)
        {
            var p = mElemPos[idx] + shift;
            var e = mElems[idx];
            Canvas.SetLeft(e, p.X);
            Canvas.SetTop(e, p.Y);
        }
    }
}
