/*
 * Builds a simulation transport panel: a position slider above a row of play, play-one, stop and
 * rewind buttons, an optional expander and a speed slider. Button clicks set Transport from each
 * button's Tag, and position changes and expander toggles fire EProp notifications to PWatch
 * subscribers. The speed slider writes the static SimSpeed, which every instance shares.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux
{
  public class SimTransport : UserControl
  {
    public enum ETransport { Stop, Play, Rewind, PlayOne }

    /// <summary>
    /// Static, so a speed slider in any new instance starts from the last speed chosen in any
    /// instance.
    /// </summary>
    public static double SimSpeed = 1.0;

    bool mExpanded;
    Slider mSlider;
    ETransport  mTransport;
    double mSliderValue;
    StackPanel  mPanel = new StackPanel();
    Border      mExpand;
    PropChangedHandler mPCHandler;

    public SimTransport(bool iExpandable, Slider slider = null)
    {
      Content         = mPanel;
      // Without a supplied slider, the range is 0 to just under 1, so the value never reaches 1.
      slider          = slider ?? new Slider{ Minimum=0, Maximum=0.9999999999 };
      slider.Orientation       = Orientation.Horizontal;
      Margin          = Geo.Thk(0,8,0,0);
      slider.Focusable = false;
      slider.Template = UI.App.Resources["BendNavSliderTemplate"] as ControlTemplate;
      slider.ValueChanged += OnSliderValueChanged;
      mPanel.Add(mSlider = slider);

      var pg = new Grid();
      // Three columns: transport buttons in the left star column, the expander in the fixed
      // 16-pixel middle, and the speed slider in the right star column.
      pg.AddColumn(1,GridUnitType.Star);
      pg.AddColumn(16,GridUnitType.Pixel);
      pg.AddColumn(1,GridUnitType.Star);

      var pp = new StackPanel{ Orientation = Orientation.Horizontal };

      // Each button's Tag holds its ETransport value, which lets all four buttons share
      // OnTransport.
      var play = new Border { Child = UI.Icon("play") , Tag = ETransport.Play }
                        .SetMargin(0,3,0,0).SetTooltip(54);
      var playOne = new Border { Child = UI.Icon("play-one") , Tag = ETransport.PlayOne }
                        .SetMargin(4,3,0,0).SetTooltip(240);
      var stop = new Border { Child = UI.Icon("stop") , Tag = ETransport.Stop}
                        .SetMargin(4,3,0,0).SetTooltip(55);
      var rewind = new Border { Child = UI.Icon("skip-to-start") , Tag = ETransport.Rewind }
                        .SetMargin(8,4,0,0).SetTooltip(56);
      play.MouseDown    += OnTransport;
      playOne.MouseDown += OnTransport;
      stop.MouseDown    += OnTransport;
      rewind.MouseDown  += OnTransport;
      pp.Add(play)
        .Add(playOne)
        .Add(stop)
        .Add(rewind);
      pg.Add(pp,0,0);
      if (iExpandable)
      {
        mExpand = new Border { Child = UI.Icon("expand-down-gray") }.SetTooltip(57);
        mExpand.MouseDown += OnExpanderClicked;
        pg.Add(mExpand,0,1);
      }

      var speed = new SpeedSlider
      {
          Minimum = 0.3,
          Maximum = 3,
          Value = SimSpeed,
          Orientation = Orientation.Horizontal,
          VerticalAlignment = VerticalAlignment.Center,
          HorizontalAlignment = HorizontalAlignment.Right,
          Focusable = false,
          Margin = Geo.Thk(0,6,0,0),
          Width = 85,
      }.SetTooltip(937);
      speed.ValueChanged += OnSpeedChanged;
      pg.Add(speed, 0, 2);
      mPanel.Add(pg);
    }
    public bool         Expanded
    {
      get { return mExpanded; }
      // Valid only on instances built with iExpandable true, because mExpand is created only then.
      set { if (mExpanded==value) return;
            mExpanded = value;
            mExpand.Child = UI.Icon(mExpanded ? "expand-up-gray" : "expand-down-gray");
            PFire(EProp.Expanded); }
    }

    public Slider      Slider => mSlider;

    public ETransport Transport
    {
      get { return mTransport;   }
      // Rewind fires on every click, while other values fire only on change; clicking Play twice
      // fires once.
      set { if (mTransport==value  && value!= ETransport.Rewind) return; mTransport=value;  PFire(EProp.Transport); } 
    }

    void OnExpanderClicked(object sender, MouseButtonEventArgs e)
    {
      Expanded = !Expanded;
    }

    void OnSpeedChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        SimSpeed = (double)e.NewValue;
    }

    void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Fires SliderValue on every position change, including changes made in code.
      mSliderValue = e.NewValue;
      PFire(EProp.SliderValue);
    }

    void OnTransport(object sender, MouseButtonEventArgs e)
    {
      Transport = (ETransport)((Border)sender).Tag;
    }

    public void PWatch(PropChangedHandler handler, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
      BA.PWatch(ref mPCHandler, handler, file, line);
    }
    public void PUnwatch(PropChangedHandler handler)
    {
      BA.PUnwatch(ref mPCHandler, handler);
    }
    public void PFire(EProp prop)
    {
      mPCHandler.Fire(this, prop);
    }
  }
}
