using System.Windows;

namespace Flux;

/// <summary>Keeps a floating window inside its owner (else the main window): after the window is shown, moved or resized,
/// and when the owner moves, it is pushed back so that it lies wholly inside, as far as it fits.</summary>
public sealed class KeepWithinOwner
{
    public KeepWithinOwner(Window win)
    {
        mWin = win;
        win.LocationChanged += (_, _) => Keep();
        win.SizeChanged += (_, _) => Keep();
        win.IsVisibleChanged += (_, _) => Keep();
        UI.MainWindowMoved += (_, _) => Keep();
    }

    void Keep()
    {
        if (mBusy || !mWin.IsVisible) return;
        var o = mWin.Owner;
        var r = o == null ? BA.RCMain : new Bound2(o.Left, o.Top, o.Left + o.ActualWidth, o.Top + o.ActualHeight);
        // An owner with no width or height gives no room to clamp into, so the window stays where
        // it is.
        if (r.Width <= 0 || r.Height <= 0) return;
        var (x, y) = Clamp(r, mWin.Left, mWin.Top, mWin.ActualWidth, mWin.ActualHeight);
        if (x == mWin.Left && y == mWin.Top) return;
        // Setting Left raises LocationChanged, which calls Keep again; mBusy makes that nested
        // call return at once.
        mBusy = true;
        (mWin.Left, mWin.Top) = (x, y);
        mBusy = false;
    }

    /// <summary>The top left of a wid x hgt rectangle at (x, y) moved into r; a rectangle too large for r keeps to its left/top edge</summary>
    public static (double X, double Y) Clamp(Bound2 r, double x, double y, double wid, double hgt)
        => (Math.Max(r.XMin, Math.Min(x, r.XMax - wid)), Math.Max(r.YMin, Math.Min(y, r.YMax - hgt)));

    readonly Window mWin;
    bool mBusy;
}
