/*
 * Shows a glob's tooltip pieces near the mouse in a single floating, transparent window that takes
 * no input. Display hides the tooltip during mouse drags, when the app is inactive, or while
 * ModeBar or Measurer are running, by treating the glob as null. A null panel closes the window
 * and forgets it; otherwise the window is created once and each new panel is mounted into it.
 * TooltipPanel lays the pieces out in a three-column grid of key, divider and value, with lines
 * between groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Lux;
namespace Flux;

public class TooltipFrame:FXWindow {
  static TooltipFrame It;
  public static void Display(Glob glob) {
    if(GLMouse.IsDragging || !UI.AppActive || ModeBar.Running || Measurer.Running) glob=null;
    var panel=TooltipPanel.MakeForGlob(glob);
    if(panel==null) {
      if(It!=null) {
        It.Visibility=Visibility.Hidden;
        It.Close();
        It=null;
      }
      return;
    }
    if(It==null) It=new();
    It.Mount(panel);
  }
  TooltipFrame() {
    Init(null,EFlag.Transparent | EFlag.Floating,null,null);
    SizeToContent=SizeToContent.WidthAndHeight;
    // A disabled window doesn't take mouse or keyboard input, so it can't steal clicks from what
    // lies under it.
    IsEnabled=false;
  }
  void Mount(UIElement elem) {
    var border=new Border() {
      Background=BA.Clr(216,255,255,255).ToBrush(),
      BorderBrush=BA.Clr(216,128,128,128).ToBrush(),
      BorderThickness=Geo.Thk(1),
      Padding=Geo.Thk(6),
      Child=elem
    };
    Content=border;
    var mp=GLMouse.Pos;
    // The border is measured with unlimited space to get its natural size before the window is
    // placed.
    border.Measure(new(double.MaxValue,double.MaxValue));
    var s=border.DesiredSize;
    // The origin is the main window's corner in window mode, and otherwise the min corner of
    // RCMain.
    var x=Experimental.WindowMode ? BA.MainWin.Left : BA.RCMain.XMin;
    var y=Experimental.WindowMode ? BA.MainWin.Top : BA.RCMain.YMin;
    // The mouse is divided by DPIScale, and the window is placed so its corner sits at the mouse,
    // clamped to the origin; with DPIScale 1.5, mp.X 300, width 120 and x 50, Left is
    // 200-120+50=130.
    Left=Math.Max((mp.X/BA.DPIScale)-s.Width+x,x);
    Top=Math.Max((mp.Y/BA.DPIScale)-s.Height+y,y);
    Visibility=Visibility.Visible;
  }
}
public class TooltipPanel:UserControl {
  readonly Grid mGrid;
  readonly Brush mBorder=BA.Clr(128,128,128).ToBrush();
  public static TooltipPanel MakeForGlob(Glob glob) {
    var pieces=new List<GElement>();
    // A null glob leaves the list empty, so no panel is made.
    glob?.GetTips(glob.TempSet=pieces);
    if(pieces.Count==0) return null;
    return new(pieces);
  }
  public static TooltipPanel MakeForObj(object obj) {
    try {
      // The flag is set only for the duration of GetFor, and finally clears it even if GetFor
      // throws.
      Hub.PickingForTooltip=true;
      var globs=Glob.GetFor(obj);
      if(globs==null || globs.Count<1) return null;
      var glob=globs[0];
      // Several globs are merged into one ConcatGlob, and a single glob is used as it is.
      if(globs.Count>1) glob=new ConcatGlob(globs);
      return MakeForGlob(glob);
    } finally {
      Hub.PickingForTooltip=false;
    }
  }
  public TooltipPanel(List<GElement> pieces) {
    mGrid=new Grid().AddCells(3);
    this.SetFont(Theme.EFont.Small);
    var first=true;
    // addLine records that a titled header was just added. Traced: header A, info, header B, info
    // gives A, line, info, line, B, line, info.
    var addLine=false;
    foreach(var piece in pieces) {
      // Developer pieces appear only when BA.DeveloperMC is set.
      if(piece.Developer && !BA.DeveloperMC) continue;
      switch(piece.GetType().Name) {
        case "GSeparator":
        case "GHeader":
          if(!first && !addLine) AddLine();
          // A blank title or the text "None" adds no title row, and addLine stays as it was.
          if(!string.IsNullOrWhiteSpace(piece.Name) && piece.Name!="None") {
            Add(piece.Name);
            addLine=true;
          }
          break;
        case "GInfos": {
          var gInfos=(GInfos)piece;
          if(!first && addLine) AddLine();
          // Pairs alternates key and value, so it is read two at a time.
          for(var n=0;n<gInfos.Pairs.Length;n+=2) {
            var t=gInfos.Pairs[n];
            var d=gInfos.Pairs[n+1];
            Add(t,d,piece.Developer,false);
          }
          addLine=false;
          break;
        }
        case "GInfo": {
          if(!first && addLine) AddLine();
          var gInfo=(GInfo)piece;
          // An untagged info uses its Name as the key, and a tagged one uses the tag.
          if(gInfo.Tag==EGTag.None) {
            Add(gInfo.Name,gInfo.Value,piece.Developer,gInfo.Highlight);
          } else {
            Add(gInfo.Tag,gInfo.Value,piece.Developer,gInfo.Highlight);
          }
          addLine=false;
          break;
        }
        default:
          Except.Incomplete();
          break;
      }
      first=false;
    }
    Content=mGrid;
  }
  int AddRow() {
    mGrid.AddRow(double.NaN);
    // Returns the index of the row just added, for placing cells in it.
    return mGrid.RowDefinitions.Count-1;
  }
  void AddLine() {
    var rx=AddRow();
    mGrid.Add(new Border() {
      Height=1,
      Margin=Geo.Thk(0,2,0,2),
      BorderBrush=mBorder,
      BorderThickness=Geo.Thk(0,1,0,0)
    }.Set(a => Grid.SetColumnSpan(a,3)),rx);
  }
  void Add(object text) {
    var rx=AddRow();
    mGrid.Add(new TextBlock() {
      Text=text.XL(),
      HorizontalAlignment=HorizontalAlignment.Center
    }.Set(a => Grid.SetColumnSpan(a,3)),rx);
  }
  void Add(object key,object value,bool developer,bool highlight) {
    // A null key or value adds no row at all.
    if(key==null || value==null) return;
    // ToUI may replace the key and value by ref; its result marks inch values for InchDebug
    // coloring.
    var inch=UI.ToUI(ref key,ref value);
    var rx=AddRow();
    var keyBlock=new TextBlock() {
      Text=key.ToString(),
      HorizontalAlignment=HorizontalAlignment.Right
    };
    mGrid.Add(keyBlock,rx,0);
    mGrid.Add(new Border() {
      Width=1,
      Margin=Geo.Thk(4,0,4,0),
      BorderBrush=mBorder,
      BorderThickness=Geo.Thk(1,0,0,0)
    },rx,1);
    var valueBlock=new TextBlock() {
      Text=value.ToString(),
      HorizontalAlignment=HorizontalAlignment.Left,
      FontWeight=FontWeights.Bold
    };
    if(inch && UI.InchDebug) valueBlock.Foreground=FBrush.InchFgrd;
    // Developer gray overrides both the inch color and the highlight.
    if(developer) {
      keyBlock.Foreground=FBrush.GrayText;
      valueBlock.Foreground=FBrush.GrayText;
    } else if(highlight) {
      valueBlock.Foreground=FBrush.ErrorText;
    }
    mGrid.Add(valueBlock,rx,2);
  }
}
