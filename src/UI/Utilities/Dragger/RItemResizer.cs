namespace Flux.Internal;

/// <summary>Resizes a report item by one of its handles: the edges of the handle's direction follow the mouse,
/// snapped to the margins and the other items</summary>
class RItemResizer : MouseDragger
{
    const double kMinSize = 4;
    readonly ReportView mView;
    readonly RItemVM mVM;
    readonly EDir9 mDir;
    readonly Bound2 mStart;

    public RItemResizer(ReportView view, RItemVM vm, EDir9 dir) : base(view)
    {
        (mView, mVM, mDir, mStart) = (view, vm, dir, vm.Item.Bound);
        view.Sizing = null;
    }

    /// <summary>The bound with the dragged edges moved, snapped, and kept at least kMinSize</summary>
    Bound2 GetBound()
    {
        var b = mStart;
        double dx = Pt.X - Anchor.X, dy = Pt.Y - Anchor.Y;
        var h = mDir.Horizontal();
        var v = mDir.Vertical();
        if (h == EDir9.W) b.XMin = Math.Min(b.XMin + dx, b.XMax - kMinSize);
        if (h == EDir9.E) b.XMax = Math.Max(b.XMax + dx, b.XMin + kMinSize);
        if (v == EDir9.N) b.YMin = Math.Min(b.YMin + dy, b.YMax - kMinSize);
        if (v == EDir9.S) b.YMax = Math.Max(b.YMax + dy, b.YMin + kMinSize);
        return mView.GetResizeSnaps(b, mDir);
    }

    protected override void Action(EAct act)
    {
        switch (act)
        {
            case EAct.Move:
                if (mVM.Overlay.Count > 0)
                    mView.Position(mVM.Overlay[0], GetBound());
                return;
            case EAct.Finish:
                mVM.Item.Bound = GetBound();
                Hub.Modified(mVM.Item);
                break;
            case EAct.Cancel:
                if (mVM.Overlay.Count > 0)
                    mView.Position(mVM.Overlay[0], mStart);
                break;
            default:
                return;
        }
        mView.EraseSnaps();
        mView.Sizing = mVM;
    }
}
