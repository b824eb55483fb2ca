/*
 * Shows a borderless, untaskbarred tool window owned by the main window and kept against its right
 * edge. The window is almost transparent until the mouse is over it. Key presses are offered to
 * KeyNotify first. Closing is refused unless a subclass sets miManualClose.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace Flux;

public class RightNavigator: Window
{
   #region  Construction
   protected RightNavigator()
   {
      WindowStyle   = WindowStyle.None;
      Owner         = BA.MainWin;
      ShowInTaskbar = false;
      ResizeMode    = ResizeMode.NoResize;
      AllowsTransparency = true;
      SnapsToDevicePixels = true;
      Background = mBgrdBrush = new SolidColorBrush(Theme.ScreenBgrd.ToColor());
      mBgrdBrush.Opacity = 0.02;
      Focusable = true;
      SizeToContent = SizeToContent.WidthAndHeight;
      // The starting position sits just inside the right edge. OnSizeChanged then aligns the
      // window's right side with the main window's right edge.
      Left = BA.RCMain.XMax - 20;
      // The top offset is 10% of the main window height, capped at 200. Example: height 1000 gives
      // 100.
      Top  = BA.RCMain.YMin + Math.Min(200, BA.RCMain.Height * 0.1);
      ShowActivated = false;
      MouseEnter += (s, e) => mBgrdBrush.Opacity = 0.8;
      MouseLeave += (s, e) => mBgrdBrush.Opacity = 0.02;
      PreviewKeyDown += OnPreviewKeydown;
      SizeChanged += OnSizeChanged;
   }
   #endregion
   //----------------------------------------------------------------------------
   protected override void OnClosing(CancelEventArgs e)
   {
      // Any close request is cancelled unless miManualClose is true.
      if (!miManualClose)
         e.Cancel = true;
   }

   private void OnPreviewKeydown(object sender, KeyEventArgs e)
   {
      // A key that KeyNotify accepts is marked handled, so the window's controls do not also
      // receive it.
      if (KeyNotify.Inject(e.Key))
         e.Handled = true;
   }

   private void OnSizeChanged(object sender, SizeChangedEventArgs e)
   {
      Left = BA.RCMain.XMax-ActualWidth;
   }
   #region Data
   protected bool                        miManualClose = false;
   protected readonly SolidColorBrush    mBgrdBrush;
   #endregion
}
