/*
 * Shows a glob's panel in a modal, resizable dialog that has no standard close button. The dialog
 * adds its own title row, with the caption and a cross icon that closes the dialog and refocuses
 * the main window. Escape or a click outside the dialog also closes it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Lux;
namespace Flux;

internal class GlobDlg:FXWindow {
  public GlobDlg(Glob glob,string caption) {
    Init(null,EFlag.Resizeable | EFlag.SizeToContent | EFlag.CloseOnEsc | EFlag.Modal | EFlag.NoCloseBtn,null,null);
    AddTitle(caption);
    Panel.Add(new PanelMaker(glob).Make(true),Dock.Top);
    this.CloseOnClickOutside();
  }
  void AddTitle(string caption) {
    var row=new DockPanel() { Background=Theme.TabBgrd.ToBrush() };
    // The icon is docked right before the label is added, so the label, as the last child, fills
    // the rest of the row.
    row.Add(UI.GetUIIcon("white-cross",12,UI.EIconStyle.Normal)
      .ToImage().SetMargin(4).Set(a => a.VerticalAlignment=VerticalAlignment.Center)
      .Set(a => a.MouseDown+= (_,_) => { Close(); BA.MainWin.Focus(); }),Dock.Right);
    row.Children.Add(new Label() {
      Content=new TextBlock() { Text=caption,VerticalAlignment=VerticalAlignment.Center },
      Padding=Geo.Thk(4),
      Foreground=Brushes.White
    });
    Panel.Add(row,Dock.Top);
  }
}
