using System.Windows.Controls;
using System.Windows.Shapes;

namespace Flux.Internal;

/// <summary>Selects report items with a rubber band on the page: dragged right, the items inside; dragged left,
/// the items it crosses. The press alone clears the selection.</summary>
class RItemSelector : MouseDragger
{
    readonly ReportView mView;
    Rectangle mBand;

    public RItemSelector(ReportView view) : base(view)
    {
        mView = view;
        view.DeselectAll();
    }

    Bound2 Band => new(Math.Min(Anchor.X, Pt.X), Math.Min(Anchor.Y, Pt.Y), Math.Max(Anchor.X, Pt.X), Math.Max(Anchor.Y, Pt.Y));

    protected override void Action(EAct act)
    {
        switch (act)
        {
            case EAct.Start:
                mBand = new Rectangle { Fill = mView.SelBrush, StrokeThickness = 0.5, Stroke = mView.HandleBrush };
                Panel.SetZIndex(mBand, 997);
                mView.Children.Add(mBand);
                break;
            case EAct.Move:
                mView.Position(mBand, Band);
                break;
            case EAct.Finish:
                mView.Children.Remove(mBand);
                mView.Select(Band, Pt.X < Anchor.X);
                break;
            case EAct.Cancel:
                mView.Children.Remove(mBand);
                break;
        }
    }
}
