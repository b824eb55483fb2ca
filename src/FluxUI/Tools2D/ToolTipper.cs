/*
 * Shows a tooltip for the object under a resting mouse. Each motion of more than 10 units restarts
 * a 700 ms timer; when it fires, the pick under the cursor is asked for a tooltip proxy, whose
 * globs are shown. The tip closes on a Moved event, when the mouse goes over 100 units from where
 * it opened, or when the proxy changes. One shared instance exists at a time.
 */
using System;
using System.Windows.Threading;
using Geo;

namespace Flux;

// ReSharper disable once InconsistentNaming
public sealed class ToolTipper : IDisposable
{
  private static ToolTipper mIt;

  private object mTipped;

  private readonly DispatcherTimer mTimer = new(DispatcherPriority.Render) {Interval = TimeSpan.FromMilliseconds(700), IsEnabled = false};
  /// <summary>
  /// Starts far off so the first motion passes the 10-unit check and starts the timer.
  /// </summary>
  private Point2 mptMouse = new Point2(-1000, -1000);
  private Point2 mptTip   = Point2.Nil;
  private ToolTipper()
  {
    GLMouse.Register(OnMouse, EMouse.Motion);
    mTimer.Tick += TimerElapsed;
  }

  /// <summary>
  /// Returns the existing instance; Dispose clears it so the next call registers a new one.
  /// </summary>
  public static ToolTipper Make()
  {
    if (mIt != null) {
      return mIt;
    }

    mIt = new ToolTipper();
    return mIt;
  }

  public void Dispose()
  {
    mIt = null;
    CloseTooltip();
    GLMouse.Unregister(OnMouse);
    mTimer.IsEnabled = false;
  }

  void CloseTooltip()
  {
    Glob.ToolTipSrc = null;
    mptTip          = Point2.Nil;
    mTipped         = null;
  }


  private void PickFunc(PickData pdata)
  {
    try {
      object po = null;
      // The flag stays set only during the pick and is reset in finally even if a tooltip call
      // throws.
      Hub.PickingForTooltip = true;
      var vm = pdata?.VModel;
      if (vm != null) {
        po = vm.GetTooltipProxy(pdata);
      }

      // Same proxy as the open tip: nothing changes, so the tip does not flicker.
      if (po != mTipped) {
        mTipped = po;
        if (po != null) {
          var globs = Glob.GetFor(po);
          // No tip is shown while a glob host or modal dialog is open.
          if (globs != null && globs.Count >= 1 && !GlobHost.IsOpen && !BA.IsModalDlgOpen) {
            BHub.SelectionContainer = pdata.XfmSrc;
            Glob.ToolTipSrc         = globs.Count == 1 ? globs[0] : new ConcatGlob(globs);
            mptTip                  = mptMouse;
          }
        }
        else {
          CloseTooltip();
        }
      }
    }
    finally {
      Hub.PickingForTooltip = false;
    }
  }

  private void TimerElapsed(object sender, EventArgs e)
  {
    var pp = GLMouse.PosPixel;
    // Tips are suppressed while the cursor is inside UI's avoid rectangle.
    if (!UI.InAvoidRect(Geo.P2(pp.X, pp.Y))) {
      PickFunc(Lux.Pick());
    }
  }

  private void OnMouse(EMouse evt)
  {
    if (evt == EMouse.Moved) {
      CloseTooltip();
      return;
    }

    var pt = GLMouse.Pos;
    if (mptMouse.DistTo(pt) > 10) {
      mptMouse = pt;
      mTimer.Stop();
      mTimer.Start();
    }

    if (!mptTip.IsNil && (pt.DistTo(mptTip) > 100)) {
      CloseTooltip();
    }
  }
}
