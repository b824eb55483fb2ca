/*
 * Shows the permit-selected logo in a transparent 212 by 48 window placed at the top-left of the
 * main window or main rectangle.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace Flux
{
  public class FluxLogo : FXWindow
  {
    public FluxLogo()
    {
      Init("", EFlag.Transparent);
      SetWindowPos();
      Width = 212;
      Height = 48;
      MinWidth = 0;
      Img = UI.GetFluxImage(Permit.Logo).ToImage();
      if(!Permit.Valdano && !Permit.Taldelor && !Permit.OneCore)
        Img.Effect = new DropShadowEffect
        {
          Opacity = 0,
          BlurRadius = 5,
          ShadowDepth = 4
        };
      Visibility = Visibility.Visible;
      Content = Img;
    }
    /// <summary>
    /// When maximized and already laid out (ActualHeight nonzero), nudges the current position by 7
    /// and 5, which adds up over repeated calls; otherwise snaps to the main window's corner.
    /// </summary>
    public void SetWindowPos()
    {
      if(Experimental.WindowMode)
      {
        if(BA.MainWin.WindowState == WindowState.Maximized && ActualHeight != 0)
        {
          Left += 7;
          Top += 5;
        }
        else
        {
          Left = BA.MainWin.Left + 2;
          Top = BA.MainWin.Top;
        }
      }
      else
      {
        Left = BA.RCMain.XMin;
        Top = BA.RCMain.YMin;
      }
    }
    public Image Img { get; }
  }
}
