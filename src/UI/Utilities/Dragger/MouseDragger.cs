using System.Windows;
using System.Windows.Input;

namespace Flux;

/// <summary>
/// Drags with the left button inside a WPF element: created while the button is down, it captures the mouse and
/// calls <see cref="Action"/> with Start at the first move, Move on each move, then Finish on release or Cancel on
/// Escape or lost capture. <see cref="Anchor"/> and <see cref="Pt"/> are in the element's coordinates.
/// </summary>
public abstract class MouseDragger
{
    protected MouseDragger(UIElement element)
    {
        mElem = element;
        Anchor = Pt = Mouse.GetPosition(element);
        element.MouseMove += OnMove;
        element.MouseLeftButtonUp += OnUp;
        element.LostMouseCapture += OnLost;
        element.PreviewKeyDown += OnKey;
        element.CaptureMouse();
    }

    /// <summary>Set by a derived constructor to give up: no step is called.</summary>
    protected bool Abort { get; set; }

    /// <summary>Where the drag began.</summary>
    protected Point Anchor { get; private set; }

    /// <summary>Where the mouse is.</summary>
    protected Point Pt { get; private set; }

    protected abstract void Action(EAct act);

    private void OnMove(object sender, MouseEventArgs e)
    {
        if (End()) return;
        Pt = e.GetPosition(mElem);
        if (!mStarted)
        {
            mStarted = true;
            Action(EAct.Start);
        }
        Action(EAct.Move);
    }

    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        Pt = e.GetPosition(mElem);
        Stop(EAct.Finish);
        e.Handled = true;
    }

    private void OnLost(object sender, MouseEventArgs e) => Stop(EAct.Cancel);

    private void OnKey(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        Stop(EAct.Cancel);
        e.Handled = true;
    }

    /// <summary>Ends an aborted drag; true if it ended.</summary>
    private bool End()
    {
        if (!Abort) return false;
        Stop(EAct.Cancel);
        return true;
    }

    private void Stop(EAct act)
    {
        if (mDone) return;
        mDone = true;
        mElem.MouseMove -= OnMove;
        mElem.MouseLeftButtonUp -= OnUp;
        mElem.LostMouseCapture -= OnLost;
        mElem.PreviewKeyDown -= OnKey;
        if (mElem.IsMouseCaptured) mElem.ReleaseMouseCapture();
        if (mStarted && !Abort) Action(act);
    }

    private readonly UIElement mElem;
    private bool mStarted, mDone;
}
