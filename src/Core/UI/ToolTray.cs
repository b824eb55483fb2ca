/*
 * Shows a small translucent strip at the bottom-right of the main area, with a timing total, an
 * attachment count and a unit toggle. Init creates the single instance, which the constructor
 * stores in mIt. Update reaches that instance only after its window has loaded. DoUpdate refreshes
 * the texts and visibilities from the current part editor and asks the LazyCall to recompute the
 * timing. It then repositions the window through a deferred callback. Clicking the ruler switches
 * the display unit, and clicking the attachment icon selects an attachment proxy for the current
 * part.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WF = System.Windows.Forms;

namespace Flux
{	public class ToolTray : Window
	{	////////////////////////////////////////////////////////////////////////
		private ToolTray()
		{	mTAttach = new TextBlock	{Margin=Geo.Thk(3,2,12,2), Text="0", VerticalAlignment=VerticalAlignment.Center}.SetFont(Theme.EFont.Bold);
			mTTiming = new TextBlock	{Margin=Geo.Thk(3,2,12,2), Text="", VerticalAlignment=VerticalAlignment.Center}.SetFont(Theme.EFont.Bold);
			mTRuler  = new TextBlock	{Margin=Geo.Thk(3,2,6,2), VerticalAlignment=VerticalAlignment.Center}.SetFont(Theme.EFont.Bold);
			Owner	= BA.MainWin;
			mIt = this;
			Background			= FBrush.TranslucentBgrd;
			AllowsTransparency	= true;
			ShowActivated		= ShowInTaskbar = Focusable = false;
			WindowStyle			= WindowStyle.None;
			SizeToContent		= SizeToContent.WidthAndHeight;
			// The window starts hidden and far to the right; DoUpdate gives it its real position
			// and visibility.
			Left				= 10000;
			Top					= 0;
			Visibility			= Visibility.Hidden;
			Owner.SizeChanged	+= (_,_)=>Update();
			var stack			= new StackPanel	{Orientation = Orientation.Horizontal}
									.Add(mITiming = UI.GetUIIcon("stopwatch", 16).ToImage())
									.Add(mTTiming);
			mITiming.ToolTip	= mTTiming.ToolTip = "?";
			ToolTipService.SetShowDuration(mITiming, int.MaxValue);
			ToolTipService.SetShowDuration(mTTiming, int.MaxValue);
			// Both the icon and the text rebuild their tooltip each time it opens, so it reflects
			// the current timing.
			mITiming.ToolTipOpening += OnTimingTooltip;
			mTTiming.ToolTipOpening += OnTimingTooltip;
			System.Windows.Controls.Image ruler;
			stack					.Add(mIAttach = UI.GetUIIcon("attach", 16).ToImage())
									.Add(mTAttach)
									.Add(ruler = UI.GetUIIcon("ruler", 16).ToImage())
									.Add(mTRuler);
			Content				= stack;
			_updateTime			= new(UpdateTiming);
			ruler.MouseDown		+= OnUnitClick;
			mTRuler.MouseDown	+= OnUnitClick;
			mIAttach.MouseDown	+= OnAttachClick;
			mTAttach.MouseDown	+= OnAttachClick;
			// The first Update is scheduled through BA.After, because Update does nothing until
			// the window is loaded.
			BA.After(1000, Update);
		}
		//Static/////////////////////////////////////////////////////////////////
		public static void Init(bool minimized)
		{	if(mIt==null)
				new ToolTray{Visibility = minimized ? Visibility.Hidden : Visibility.Visible};
		}
		public static void Update() {var tt=mIt; if(tt!=null && tt.IsLoaded) mIt.DoUpdate();}
		/// <summary>
		/// MConsole subtracts this from its own width so the two windows do not overlap.
		/// </summary>
		public static double ContentWidth => mIt.ActualWidth;
		//Temporal Methods//////////////////////////////////////////////////////
		private void DoUpdate()
		{	mTRuler.Text = UI.Inch ? "inch" : "mm";
			if(PartEditor.Current == null)
				mIAttach.Visibility = mTAttach.Visibility = mITiming.Visibility = mTTiming.Visibility = Visibility.Collapsed;
			else
			{	var part = PartEditor.Current.Part;
				mIAttach.Visibility = mTAttach.Visibility = Visibility.Visible;
				mTAttach.Text = part.Info.Attachments.Length.ToString();
				if(PartEditor.Current.Skin == EPartView.Timing)
				{	mITiming.Visibility = mTTiming.Visibility = Visibility.Visible;
					// Timing is recomputed only while the part is shown in the Timing view.
					_updateTime.Exec();
				}
				else
					mITiming.Visibility = mTTiming.Visibility = Visibility.Collapsed;
			}
			// Positioning is deferred so that ActualWidth and ActualHeight are read after the
			// changed texts and visibilities have been laid out.
			BA.After(1,()=>
			{	var size = new Size(ActualWidth, ActualHeight);
				if(Experimental.WindowMode)
				{	if(BA.MainWin.WindowState == WindowState.Maximized)
					{	double dpiScale = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M11;
						var screen = WF.Screen.FromHandle(new WindowInteropHelper(BA.MainWin).Handle);
						double left = screen.WorkingArea.Left/dpiScale;
						Left = left + BA.MainWin.ActualWidth - size.Width - 18;
						Top = BA.MainWin.ActualHeight - size.Height - DocumentTab.It.ActualHeight - 18;
					}
					else
					{	Left = BA.MainWin.Left + BA.MainWin.ActualWidth - size.Width;
						Top = BA.MainWin.Top + BA.MainWin.ActualHeight - size.Height - DocumentTab.It.ActualHeight;
					}
				}
				else
				{	Left	= BA.RCMain.XMax - size.Width;
					Top		= BA.RCMain.YMax - size.Height - DocumentTab.It.ActualHeight;
				}
				Visibility = BA.MainWin.Visibility;
			});
		}
		private void UpdateTiming()
		{	var tech = FTech;
			if(tech==null)
				return;
			mTTiming.Text = FTimeComputer.GetTotal(tech).ToS(1) + "s";
		}
		private void OnTimingTooltip(object sender, ToolTipEventArgs e)
		{	var tech = FTech;
			if(tech==null)
				return;
			string text = "";
			if(UI.CtrlPressed && UI.ShiftPressed)
			{	int index = 0;
				var data = FTimeComputer.GetRawTiming(tech);
				var dict = tech.FMachine.TimingDict;
				foreach(var d in data)
				{	if(d.Index != index)
					{	index = d.Index;
						if(d.Index > 99)
							text += $"\nSide{d.Index/100}|";
						else
							text += $"\nBend{d.Index}|";
					}
					// Each entry shows an optional "Nx" count prefix, then the tag and its time
					// (dict[tag] times count, one decimal place) wrapped in asterisks for
					// Markdown.
					string time = (dict[d.Tag]*d.Count).ToS(1);
					if(d.Count > 1)
						text += $"{d.Count}x";
					text += $"{d.Tag}(*{time}*) ";
				}
			}
			else
			{	var data = FTimeComputer.GetSummary(tech);
				foreach(var d in data)
					text += $"{d.Key.XL()}|*{d.Value.ToS(1)}*\n";
			}
			((FrameworkElement)sender).ToolTip = Markdown.Render(text.Trim());
		}
		private static FoldTech? FTech => PartEditor.Current?.Part.FoldTech;
		private static void OnAttachClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{	var part = PartEditor.Current?.Part;
			if(part!=null)
				BHub.Selection = new Attachment.Proxy(part);
		}
		private void OnUnitClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{	var idx = UI.PickOne(["mm", "inch"], UI.Inch? 1:0, true);
			if(idx==0) UI.Unit=EUnit.MM;
			if(idx==1) UI.Unit=EUnit.Inch;
			DoUpdate();
			BA.MainWin.Focus();
		}
		////////////////////////////////////////////////////////////////////////
		private readonly LazyCall _updateTime;
		private readonly TextBlock mTAttach;
		private readonly TextBlock mTTiming;
		private readonly TextBlock mTRuler;
		private readonly System.Windows.Controls.Image mIAttach;
		private readonly System.Windows.Controls.Image mITiming;
		private static ToolTray? mIt;
	}
}
