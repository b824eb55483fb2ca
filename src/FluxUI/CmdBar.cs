/*
 * Hosts a floating, transparent, size-to-content window that shows a vertical strip of command
 * icons, optionally with labels, reachable through the static It. SetCmds sets the command list:
 * it drops None entries and rebuilds the strip on the UI thread. Refresh regenerates every cell
 * from mCmds, the selected command and the spring-loaded mode, then sizes the window to the
 * measured stack. Clicks and shortcut keys both send the chosen ECmd to FX.IssueCmd, and selection
 * changes notify watchers through PFire.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
namespace Flux
{
  public class CmdBar : FXWindow, INotifyPropChanged
  {
    /// <summary>
    /// Property reported to watchers whenever SelectedCmd changes.
    /// </summary>
    const EProp VC = EProp.SelectedCmd;
    /// <summary>
    /// When not None, this command is highlighted instead of mSelectedCmd; it is static, so every
    /// instance shares it.
    /// </summary>
    static ECmd mSpringLoadedMode = ECmd.None;

    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) => BA.PWatch(ref mPCHandler, handler, file, line);
    public void PUnwatch(PropChangedHandler handler) => BA.PUnwatch(ref mPCHandler, handler);
    public void PFire(EProp prop) => mPCHandler.Fire(this, prop);
    /// <summary>
    /// Registers itself as It and watches settings for caption changes. It places the window at the
    /// left edge of the main window or main rectangle, 200 or 120 below its top depending on
    /// permits, then fills the default commands and hooks language and key events so later changes
    /// re-render.
    /// </summary>
    public CmdBar()
    {
      Init("", FXWindow.EFlag.SizeToContent | FXWindow.EFlag.Transparent);
      It = this;
      It.Name = "CmdBar";
      FX.Settings.SSite.PWatch(CorePropChanged);
      Left = Experimental.WindowMode ? BA.MainWin.Left : BA.RCMain.XMin;
      if(Experimental.WindowMode)
        Top = BA.MainWin.Top + (Permit.Valdano || Permit.Taldelor ? 200 : 120);
      else
        Top = BA.RCMain.YMin + (Permit.Valdano || Permit.Taldelor ? 200 : 120);
      mStack = new StackPanel();
      // Only the right corners are rounded, so the strip sits flush against the left edge.
      Panel.Children.Add(new Border()
      {
        Background = BA.Clr(176, 200, 200, 208).ToBrush(),
        CornerRadius = new CornerRadius(0, 8, 8, 0),
        Child = mStack
      });
      SetDefaultCmds();
      Visibility = Visibility.Visible;
      FX.LanguageChanged += (_, _) => Refresh();
      KeyNotify.Listen(KeyNotify.EClient.CmdBar, KeyWatch);
    }
    /// <summary>
    /// In window mode while maximized, Left is shifted by 6 from its current value, so each call
    /// moves the bar further right; otherwise it snaps to the main window or main rectangle, 60 or
    /// 80 below its top.
    /// </summary>
    public void SetWindowPos()
    {
      if(Experimental.WindowMode)
      {
        // Clears any animation on Top; a WPF animation overrides local values, so the Top
        // assignment below would not show otherwise.
        BeginAnimation(TopProperty, null);
        if(BA.MainWin.WindowState == WindowState.Maximized)
        {
          Left += 6;
        }
        else
        {
          Left = BA.MainWin.Left;
          Top = BA.MainWin.Top + 60;
        }
      }
      else
      {
        Left = BA.RCMain.XMin;
        Top = BA.RCMain.YMin + 80;
      }
    }
    /// <summary>
    /// Setting this re-renders at once; It must already be set, since the setter calls It.Refresh
    /// directly.
    /// </summary>
    public static ECmd SpringLoadedMode
    {
      set
      {
        mSpringLoadedMode = value;
        It.Refresh();
      }
    }
    public ECmd[] Cmds { get { return mCmds; } }
    public static CmdBar It { get; private set; }
    /// <summary>
    /// Reads None when no bar exists. A set is ignored without a bar or when the value is
    /// unchanged; otherwise it re-renders and then fires SelectedCmd to watchers.
    /// </summary>
    public static ECmd SelectedCmd
    {
      get { return It?.mSelectedCmd ?? ECmd.None; }
      set
      {
        if(It == null) return;
        if(It.mSelectedCmd == value) return;
        It.mSelectedCmd = value;
        It.Refresh();
        It.PFire(VC);
      }
    }
    /// <summary>
    /// Re-renders only on an actual change, adding or removing the text label under each icon.
    /// </summary>
    public bool NeedLabels
    {
      set
      {
        if(mNeedLabels != value)
        {
          mNeedLabels = value;
          Refresh();
        }
      }
    }
    public static void SetCmds(params ECmd[] cmds)
    {
      It?.SetCmdsImp(cmds);
    }
    /// <summary>
    /// Lists the databases the user may open; SetDefaultCmds shows DBMenu only when this is
    /// non-empty. MachineDB needs a manifest with at least one line. CustomBendDB is added under a
    /// TBSBendCalc default machine unless the open part's bend technology uses TechBilibin, so it
    /// is also added when no part is open.
    /// </summary>
    public static EGTag[] DBCmds
    {
      get
      {
        List<EGTag> a = new();
        if(Permit.MaterialDB) a.Add(EGTag.MaterialDB);
        if(Permit.MachineDB)
        {
          var lines = BA.OpenRead("mc:manifest.txt").ReadAllLines();
          if(lines.Count > 0) a.Add(EGTag.MachineDB);
        }
        if(Permit.Bend)
        {
          a.Add(EGTag.BendTools);
          if(BendMachine.Default?.BendCalc is TBSBendCalc)
          {
            var can = false;
            var technology = PartEditor.Current?.Part.BendTech;
            if(technology != null)
              can = technology.Settings.BendCalc == Sheaf.EBendCalc.TechBilibin;
            if(!can)
              a.Add(EGTag.CustomBendDB);
          }
        }
        if(Permit.BendCell)
          a.AddM(EGTag.BGrippers);
        if(Permit.FormDB)
          a.Add(EGTag.FormsDB);

        return a.ToArray();
      }
    }
    /// <summary>
    /// Conditional entries become None, which SetCmdsImp drops, or Separator, which stays as a
    /// spacer. For example, with the Viewer permit both Setup and DBMenu become separators, and
    /// ShopFloor swaps MainDB for RunJobs.
    /// </summary>
    public static void SetDefaultCmds()
    {
      var vw = Permit.Viewer;
      var b = Permit.Laser || Permit.Punch;
      SetCmds(ECmd.MainNew,
        b && !Permit.BoostTZLaser
         ? ECmd.LaserNew : ECmd.None,
        ECmd.Separator,
        ECmd.Document,
        !vw ? ECmd.Setup : ECmd.Separator,
        DBCmds.Length != 0 && !vw ? ECmd.DBMenu : ECmd.Separator,
        Permit.ShopFloor
           ? ECmd.RunJobs
           : ECmd.MainDB
      );
    }
    /// <summary>
    /// Only CmdBarCaption is handled; it turns labels on or off from the environment setting.
    /// </summary>
    private void CorePropChanged(object sender, EProp prop)
    {
      switch(prop)
      {
      case EProp.CmdBarCaption:
        NeedLabels = FX.Env.CmdBarCaption;
        break;
      }
    }

    /// <summary>
    /// Parallel to mKeyCmd: entry i maps to the command at the same index, so both arrays must keep
    /// the same length and order. Repeated keys are tried in order; for S, ProgEdit wins over
    /// ManageBack and ManageNext when it is on the bar.
    /// </summary>
    static readonly Key[] mKeys = {
      Key.W,
      Key.O,
      Key.S,
      Key.S,
      Key.S,
      Key.M,
      Key.A,
      Key.C,
      Key.A,
      Key.E,
      Key.I,
      Key.R,
      Key.T,
      Key.R,
      Key.D,
      Key.R,
      Key.J,
      Key.K,
      Key.R,
      Key.X,
      Key.S,
      Key.H,
      Key.E
    };
    static readonly ECmd[] mKeyCmd = {
      ECmd.Navigate,
      ECmd.MainNew,
      ECmd.ProgEdit,
      ECmd.ManageBack,
      ECmd.ManageNext,
      ECmd.Ruler,
      ECmd.Parts,
      ECmd.BCTeachRobot,
      ECmd.Parts,
      ECmd.OrderEdit,
      ECmd.Inventory,
      ECmd.MetalTrace,
      ECmd.Setup,
      ECmd.Settings,
      ECmd.DBMenu,
      ECmd.Stock,
      ECmd.LaserNew,
      ECmd.LaserDBCmd,
      ECmd.BoostTZLaserNest,
      ECmd.Sequence,
      ECmd.Sort,
      ECmd.Quick,
      ECmd.SheetEdit
    };

    /// <summary>
    /// Returns true only when the key maps to a command currently on the bar; that command is
    /// deferred through BA.Post instead of running inside the key handler. Shift suppresses all
    /// shortcuts.
    /// </summary>
    bool KeyWatch(Key key)
    {
      if(UI.ShiftPressed) return false;
      for(int i = 0, e = mKeys.Length; i < e; i++)
      {
        var k = mKeys[i];
        if(key == k)
        {
          // With BoostTZLaser, O ends the search and returns false, so it never issues MainNew.
          if(key == Key.O)
            if(Permit.BoostTZLaser) break;

          var cmd = mKeyCmd[i];
          if(mCmds.Contains(cmd))
          {
            BA.Post(() => FX.IssueCmd(cmd));
            return true;
          }
        }
      }
      return false;
    }
    private ECmd[] mCmds;
    private ECmd mSelectedCmd = ECmd.None;
    private bool mNeedLabels;
    private PropChangedHandler mPCHandler;
    readonly StackPanel mStack;

    /// <summary>
    /// Icon names per command; commands missing here fall back to blank in Refresh, and several
    /// commands share one icon.
    /// </summary>
    static readonly Dictionary<ECmd, string> sCmdImages = new()
    {
      { ECmd.MainNew,     "document"},
      { ECmd.Setup,       "settings"},
      { ECmd.MainDB,      "info"},
      { ECmd.MaterialDB,  "literature"},
      { ECmd.OrderEdit,   "pencil"},
      { ECmd.Parts,       "plus"},
      { ECmd.Settings,    "gear"},
      { ECmd.PlayFilm,    "playfilm"},
      { ECmd.BCTeachRobot,"robot"},
      { ECmd.Navigate,    "signpost"},
      { ECmd.NCImages,    "camera"},
      { ECmd.Ruler,       "ruler"},
      { ECmd.Separator,   "blank"},
      { ECmd.ManageBack,  "sorting"},
      { ECmd.ManageNext,  "sorting-back"},
      { ECmd.MetalTrace,  "tag"},
      { ECmd.Document,    "globe"},
      { ECmd.Inventory,   "inventory"},
      { ECmd.BCRobotDim,  "robot-dim"},
      { ECmd.Costing,     "coins"},
      { ECmd.Factory,     "factory"},
      { ECmd.Ticket,      "ticket"},
      { ECmd.ProgEdit,    "pencil"},
      { ECmd.RunJobs,     "circled-down"},
      { ECmd.DBMenu,      "data-config"},
      { ECmd.Stock,       "gear"},
      { ECmd.LaserNew,    "nestjob"},
      { ECmd.LaserDBCmd,  "laserdb"},
      { ECmd.MainWarehouse,     "pallets"},
      { ECmd.BoostTZLaserNest,  "gear"},
      { ECmd.Sequence,    "seqlines"},
      { ECmd.Sort,        "sorting"},
      { ECmd.Markup,      "pencil"},
      { ECmd.Quick,       "lightning"},
      { ECmd.SheetEdit,   "pencil"},
    };

    /// <summary>
    /// Both icon cells and labels carry their ECmd in Tag, so one handler serves both.
    /// </summary>
    private void CmdClicked(object sender, MouseButtonEventArgs e)
    {
      var fe = sender as FrameworkElement;
      if(fe?.Tag is ECmd cmd)
        FX.IssueCmd(cmd);
    }
    /// <summary>
    /// Rebuilds all children from scratch. Each command gets a 32-wide cell, 24 high for
    /// separators, plus a label beneath it when labels are on. English, Arabic and Korean use
    /// centered layout with a left margin of 4 instead of 13.
    /// </summary>
    private void Refresh()
    {
      mStack.Children.Clear();
      Brush clrFore,
            clrBackLight;
      bool need_flip = false;
      {
        clrFore = Color32.Gray(101).ToBrush();
        // An alpha of 1 is almost invisible, but unlike a fully transparent pixel in a transparent
        // window it still receives mouse clicks.
        clrBackLight = BA.Clr(1, 255, 255, 255).ToBrush();
        need_flip = FX.Env.Language == ELanguage.English ||
                    FX.Env.Language == ELanguage.Arabic ||
                    FX.Env.Language == ELanguage.Korean;
      }
      foreach(var cmd in mCmds)
      {
        var cell = new Border
        {
          Width = 32,
          Height = cmd == ECmd.Separator ? 24 : 32,
          Margin = new(need_flip ? 4 : 13, 2, 0, mNeedLabels ? 0 : 12),
          Background = clrBackLight,
          Tag = cmd
        };
        if(!need_flip)
          cell.HorizontalAlignment = HorizontalAlignment.Left;
        mStack.Children.Add(cell);
        // BoostTZLaser hides MainNew and LaserNew while keeping them in the stack.
        if(Permit.BoostTZLaser)
        {
          if(
            cmd == ECmd.MainNew ||
            cmd == ECmd.LaserNew
          )
          cell.Visibility = Visibility.Collapsed;
        }
        if(cmd != ECmd.Separator)
        {
          // A placeholder tooltip is needed so ToolTipOpening fires; the real content is built
          // there.
          cell.ToolTip = "?";
          cell.ToolTipOpening += OnCmdTooltipOpening;

          var image = sCmdImages.GetValueOrDefault(cmd, "blank").GetUIIcon(32).ToImage(28);
          if(!need_flip)
            image.HorizontalAlignment = HorizontalAlignment.Left;
          // Highlights the spring-loaded command while one is set, otherwise the selected one. The
          // glow is a blurred alpha-mask copy of the icon layered beneath it.
          if((mSpringLoadedMode != ECmd.None ? cmd == mSpringLoadedMode : cmd == mSelectedCmd))
          {
            var p = new Canvas { Width = need_flip ? 28 : 32, Height = 28 };
            var backLight = sCmdImages.GetValueOrDefault(cmd, "blank").GetUIIcon(
              size: 32,
              style: UI.EIconStyle.AlphaMask
            ).ToImage(28);
            backLight.Effect = new System.Windows.Media.Effects.BlurEffect { Radius = Theme.IconGlowRadius };
            p.Children.Add(backLight);
            p.Children.Add(image);
            cell.Child = p;
          }
          else
            cell.Child = image;

          cell.MouseUp += CmdClicked;
          if(mNeedLabels)
          {
            string xln = cmd.XL();
            if(FX.Env.Language == ELanguage.English) xln = xln.ToLower();
            var label = new Label
            {
              Margin = new(need_flip ? 4 : 12, -3, 2, 5),
              Foreground = clrFore,
              Padding = Geo.Thk(0),
              Content = xln,
              HorizontalContentAlignment = need_flip ? HorizontalAlignment.Center : HorizontalAlignment.Left,
              Background = clrBackLight,
              Tag = cmd
            };
            label.SetFont(Theme.EFont.Tree);
            label.MouseUp += CmdClicked;
            mStack.Children.Add(label);
            if(Permit.BoostTZLaser)
            {
              if(
                cmd == ECmd.MainNew ||
                cmd == ECmd.LaserNew
              )
              label.Visibility = Visibility.Collapsed;
            }
          }
        }
      }
      // Measuring with unbounded space gives the stack's natural height, which becomes the window
      // height.
      mStack.Measure(new Size(double.MaxValue, double.MaxValue));
      Height = mStack.DesiredSize.Height;
    }
    /// <summary>
    /// None entries are removed before comparing. An identical list with nothing selected is a
    /// no-op; otherwise the selection is cleared and the refresh runs through UI.UIExec.
    /// </summary>
    private void SetCmdsImp(params ECmd[] cmds)
    {
      var seq = cmds.Where(a => a != ECmd.None).ToArray();
      if(mCmds != null && seq.EQ(mCmds) && mSelectedCmd == ECmd.None)
        return;
      mSelectedCmd = ECmd.None;
      mCmds = seq;
      UI.UIExec(Refresh);
    }

    /// <summary>
    /// Closing is always cancelled, so the window stays alive as the shared It instance.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      e.Cancel = true;
    }

    /// <summary>
    /// Each time it opens, builds the tooltip from the localized text for key
    /// ECmd.&lt;name&gt;.Tooltip, falls back to the enum name, and keeps it shown for 60000 ms.
    /// </summary>
    static void OnCmdTooltipOpening(object sender, ToolTipEventArgs e)
    {
      var bdr = (Border)sender;

      var cmd = (ECmd)bdr.Tag;
      string en_key = "ECmd."+cmd.ToString() + ".Tooltip";
      en_key = en_key.EnglishName();
      if(en_key != null)
        bdr.ToolTip = Markdown.Render(en_key, double.NaN, Theme.EFont.Tree);
      else
        bdr.ToolTip = cmd.ToString();
      ToolTipService.SetShowDuration(bdr, 60000);
    }
    }
}
