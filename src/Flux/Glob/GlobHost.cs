/*
 * Hosts one shared floating window that shows the current glob's panel. The first Display call
 * creates the window, and later calls reuse it. Display builds the panel through a PanelMaker kept
 * in sMaker. It places the window at the saved position or next to the mouse, and it hides the
 * window when the glob is null or the panel is empty. The static tag methods pass updates on to
 * that maker and do nothing before the first panel is made. The window saves its position whenever
 * it moves, listens for keys only while visible, and clears its content when hidden.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using Lux;
namespace Flux;

[PStatic] public class GlobHost:Window {
  const double TOP=100,LEFT=100;
  [PStatic] static bool sGlobPinned=true;
  [PStatic] static Point2 sGlobPosition=new(LEFT,TOP);
  static Border sContentHost,sPromptHost;
  static GlobHost sHost;
  static PanelMaker sMaker;
  public static void Display(Glob glob) {
    if(glob==null) {
      if(sHost!=null) sHost.Visibility=Visibility.Hidden;
      return;
    }
    var pop=false;
    // A newly created window always pops to the mouse unless pinning overrides it below.
    if(sHost==null) {
      sHost=new();
      pop=true;
    } else if(!sHost.IsActive) {
      var rel=BA.GetMousePos(sHost);
      // An inactive window pops only when the mouse is more than 16 units outside its bounds; with
      // Width 200, a rel.X of 210 keeps the saved place and 220 pops.
      if(rel.X<-16 || rel.X>sHost.Width+16 || rel.Y<-16 || rel.Y>sHost.Height+16) pop=true;
    }
    sMaker=new(glob);
    var panel=sMaker.Make(false);
    // A null panel hides the window but leaves sMaker set to the new maker.
    if(panel==null) {
      sHost.Visibility=Visibility.Hidden;
      return;
    }
    sHost.SetContent(panel);
    // Pinning always wins, so a pinned window stays at its last saved position.
    if(IsPinned) pop=false;
    var m=sHost.Content.As<FrameworkElement>().Measure();
    sHost.Width=(int)m.Width;
    sHost.Height=(int)m.Height;
    var at=sGlobPosition;
    if(pop) {
      // A popped window's top-left corner goes 8 units right of and below the mouse, measured
      // relative to the main window.
      at=BA.GetMousePos(BA.MainWin).ToPoint2()+new Vector2(8,8);
    }
    // The full width and height are passed, so the nudge accounts for the whole window and not
    // just its corner.
    at=UI.NudgeToAvoid(new(at.X,at.Y,at.X+sHost.Width,at.Y+sHost.Height));
    sHost.Left=at.X;
    sHost.Top=at.Y;
    sHost.Visibility=Visibility.Visible;
    // Focus is requested later through BA.After, not right after the window becomes visible.
    BA.After(10, () => {
      sHost.Focus();
    });
  }
  public static void SetWindowPos() {
    if(sHost==null) return;
    sHost.SetWindowPositionFromTopLeft(LEFT,TOP);
  }
  public static void DataToScreen(EGTag tag) => sMaker?.DataToScreen(tag);
  public static void SetFocus(EGTag tag) => sMaker?.SetFocus(tag);
  public static void Enable(EGTag tag,bool value) => sMaker?.Enable(tag,value);
  public static void CheckTracking(EGTag tag) => sMaker?.CheckTracking(tag);
  public static void SetTooltip(EGTag tag,object value) => sMaker?.SetTooltip(tag,value);
  public static void SetRange(EGTag tag,double min,double max) => sMaker?.SetRange(tag,min,max);
  public static void ChoicesChanged(EGTag tag) => sMaker?.ChoicesChanged(tag);
  public static void LockUpdates(EGTag tag) => sMaker?.LockUpdates(tag);
  public static void ShowPrompt(string message=null) {
    // A prompt needs both a window and a maker, so calls made before the first Display are
    // ignored.
    if(sMaker==null || sHost==null) return;
    sHost.SetPrompt(message);
  }
  public static bool IsOpen => sHost!=null && sHost.Visibility==Visibility.Visible;
  public static Window It => sHost;
  public static bool IsPinned {
    get => sGlobPinned;
    set => sGlobPinned=value;
  }
  GlobHost() {
    Name="Glob";
    SnapsToDevicePixels=true;
    WindowStyle=WindowStyle.None;
    ResizeMode=ResizeMode.NoResize;
    ShowActivated=false;
    ShowInTaskbar=false;
    Owner=BA.MainWin;
    Visibility=Visibility.Hidden;
    SizeToContent=SizeToContent.WidthAndHeight;
    Background=FBrush.DlgBgrd;
    BorderThickness=Geo.Thk(1);
    BorderBrush=FBrush.DlgBorder;
    AllowsTransparency=true;
    Focusable=true;
    Content=new DockPanel().AddCh(out var dock);
    // The prompt strip is docked at the bottom before the content border is added, so the content
    // fills the remaining space.
    dock.Add(sPromptHost=new() {
      Background=new SolidColorBrush(Color.FromArgb(180,10,60,10)),
      HorizontalAlignment=HorizontalAlignment.Stretch,
      VerticalAlignment=VerticalAlignment.Bottom
    },Dock.Bottom);
    dock.Children.Add(sContentHost=new Border());
    MouseDown+=(_,e) => {
      // Dragging with the left button moves the window, and LocationChanged then stores the new
      // position.
      if(e.ChangedButton==MouseButton.Left) this.SafeDragMove();
    };
    LocationChanged+=(_,_) => {
      sGlobPosition=new(Left,Top);
    };
    PreviewKeyDown+=OnPreviewKeyDown;
    IsVisibleChanged+=OnVisibleChanged;
  }
  void OnVisibleChanged(object sender,DependencyPropertyChangedEventArgs e) {
    if(IsVisible) {
      KeyNotify.Listen(KeyNotify.EClient.Glob,KeyWatch);
    } else {
      KeyNotify.StopListening(KeyWatch);
      // Hiding drops both the prompt and the panel; Display always sets fresh content.
      sPromptHost.Child=null;
      sContentHost.Child=null;
    }
  }
  void SetContent(FrameworkElement content) {
    // The owner is reset on every content change to the active window, or to the main window if
    // there is none.
    Owner=UI.ActiveWindow ?? BA.MainWin;
    sContentHost.Child=content;
  }
  void SetPrompt(string text) {
    if(text==null) {
      sPromptHost.Child=null;
      return;
    }
    sPromptHost.Child=new TextBlock() {
      Foreground=Brushes.White,
      FontSize=Theme.SmallFontSize,
      Margin=Geo.Thk(4),
      Text=text
    };
  }
  bool KeyWatch(Key key) {
    if(key==Key.Escape) {
      // Escape posts a null selection instead of making it inside the key hook, and reports the
      // key as handled.
      BA.Post(() => Glob.Select(null));
      return true;
    } else if(key==Key.Tab) {
      // Tab moves focus to the first control in the window.
      MoveFocus(new(FocusNavigationDirection.First));
      return true;
    }
    return false;
  }
  void OnPreviewKeyDown(object sender,KeyEventArgs e) {
    if(e.Key==Key.Enter) {
      if(e.Source is TextBox tb) {
        var hadFocus=tb.IsFocused;
        tb.MoveFocus(new(FocusNavigationDirection.Next));
        var hasFocus=tb.IsFocused;
        // Enter moves focus to the next control; if focus stayed in the box, it bounces through
        // the main window and back into the box. The key is handled either way.
        if(hadFocus && hasFocus) {
          BA.MainWin.Focus();
          Keyboard.Focus(tb);
        }
        e.Handled=true;
        return;
      }
    } else {
      // Keys other than Enter go first to KeyNotify; a key it accepts goes no further.
      if(KeyNotify.Inject(e.Key)) {
        e.Handled=true;
        return;
      }
      var handled=!(e.Source is TextBox) && BA.CtrlPressed;
      // With Ctrl held outside a text box, any key except a Ctrl key moves focus to the main
      // window; the event is not marked handled.
      if(handled && e.Key is not(Key.LeftCtrl or Key.RightCtrl)) BA.MainWin.Focus();
    }
  }
  protected override void OnClosed(EventArgs e) {
    sGlobPosition=new(Left,Top);
    // Clearing sHost makes the next Display build a new window at the saved position.
    sHost=null;
  }
}
