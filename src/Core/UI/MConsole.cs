/*
 * Shows timestamped messages as a stack of labels in a transparent, borderless window owned by the
 * main window, placed along the bottom of the main area. Print creates the single instance on the
 * UI thread when needed, skips Detail messages unless BA.DeveloperMC is set, and passes the text
 * to Out. Out builds a label, appends a history line, and adds the label to both mLabels and
 * mStack, which are kept in the same order. A timer calls DoTrim to drop old labels. DoReposition
 * sets the window's height to the sum of the label heights and places it above the document tab,
 * leaving room for the tool tray's width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WF = System.Windows.Forms;
using WPoint = System.Windows.Point;

namespace Flux
{	public class MConsole : Window
	{	/////////// Static Methods/Properties /////////////////////////////////
		public static bool IsHistoryEmpty => sIt == null || sIt.mHistory.Count == 0;
		public static void DumpHistory(string textFilePath)
		{	if(sIt != null)
				File.WriteAllLines(textFilePath, sIt.mHistory);
		}
		public static MConsole? It => sIt;
		public static void Print(EOut eo, string fmt,params object[] args)
		{	UI.UIExec(()=>{sIt ??= new();});
			if(eo == EOut.Detail && !BA.DeveloperMC)
				return;
			UI.UIExec(()=>{sIt.Out(eo, fmt, args);});
		}
		public static void SetWindowPos() => sIt?.DoReposition();
		public static void CtxChanged(int message)
		{	if(sIt==null)
				return;
			bool changed = false;
			// The loop runs backwards so RemoveAt does not shift labels that have not been visited
			// yet; the same index is valid in mStack.Children because both lists stay in step.
			for(int i=sIt.mLabels.Count-1; i>=0; i--)
			{	var tup = sIt.mLabels[i];
				var eo = (EOut)tup.Item1.Tag;
				if(eo is EOut.Warning or EOut.Error)
				{	sIt.mStack.Children.RemoveAt(i);
					sIt.mLabels.RemoveAt(i);
					changed = true;
				}
			}
			// This is checked before the new messages are printed, so the info message appears
			// only when no labels remained after warnings and errors were cleared.
			bool empty = sIt.mLabels.Count == 0;
			if(message != 0)
				Print(EOut.Warning, message.XL());
			if(empty)
				Print(EOut.Info, 736.XL());
			if(changed)
				sIt.DoReposition();
		}
		/////////// Constructor ////////////////////////////////////////////////
		private MConsole()
		{	Owner							= BA.MainWin;
			Background						= Brushes.Transparent;
			Focusable						= false;
			ShowActivated					= false;
			WindowStyle						= WindowStyle.None;
			ShowInTaskbar					= false;
			Width							= 1000;
			Height							= 0;
			Content							= mStack;
			AllowsTransparency				= true;
			Visibility						= BA.MainWin.WindowState == WindowState.Minimized? Visibility.Hidden : Visibility.Visible ;
			mFont							= new FontFamily(Theme.StdFont);
			mFontWeight						= Theme.StdFontWeight.Convert<FontWeight>();
			mFontStretch					= FontStretches.Condensed;
			mBgrd							= FBrush.TranslucentBgrd;
			mTimer.Tick						+= (_,_)=>DoTrim();
			Owner.SizeChanged				+= (_,_)=>DoReposition();
		}
		private void DoReposition()
		{	Height = mLabels.Sum(l=>l.Item1.Height) + 2;
			if(Experimental.WindowMode)
			{	if(BA.MainWin.WindowState == WindowState.Maximized)
				{	var screen = WF.Screen.FromHandle(new WindowInteropHelper(BA.MainWin).Handle);
					Left	= screen.WorkingArea.Left;
					Top		= screen.WorkingArea.Height - Height - DocumentTab.It.ActualHeight;
					Width	= screen.WorkingArea.Width - ToolTray.ContentWidth;
				}
				else
				{	Left	= BA.MainWin.Left;
					Top		= BA.MainWin.Top + BA.MainWin.ActualHeight - Height - DocumentTab.It.ActualHeight;
					Width	= BA.MainWin.ActualWidth - ToolTray.ContentWidth;
				}
			}
			else
			{	Left	= BA.RCMain.XMin;
				Top		= BA.RCMain.YMax - Height - DocumentTab.It.ActualHeight;
				Width	= BA.RCMain.Width - ToolTray.ContentWidth;
			}
		}
		private bool DoTrim()
		{	bool changed = false;
			while(mLabels.Count != 0)
			{	var rec = mLabels[0];
				// The loop stops when 25 or fewer labels remain and the oldest label is still
				// young enough: 15 s when it is the only label, otherwise 10 s. With 30 labels,
				// five are removed regardless of age, and then any remaining labels older than 10
				// s are dropped. Only the front label is tested because labels are appended in
				// time order.
				if(mLabels.Count-25 <= 0 && (DateTime.Now-rec.Item2).TotalMilliseconds <= (mLabels.Count<2? 15000: 10000))
					break;
				mStack.Children.Remove(rec.Item1);
				mLabels.RemoveAt(0);
				changed = true;
			}
			if(changed)
				DoReposition();
			// Out uses the result so that the window is repositioned only once per message.
			return changed;
		}
		private TextBlock MakeLabel(EOut eo, string text)
		{	var typeface = new Typeface(mFont, FontStyles.Normal, mFontWeight, mFontStretch);
			// The text is measured at the window's width so the label gets its wrapped height; the
			// +12 in Width covers the 6+6 horizontal padding.
			var ftext = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, Theme.StdFontSize, Brushes.Black, BA.DPIScale) {MaxTextWidth = It.Width};
			var label = new TextBlock
			{	FontFamily		= mFont,
				FontSize		= Theme.StdFontSize,
				FontWeight		= mFontWeight,
				FontStyle		= FontStyles.Normal,
				Text			= text,
				Padding			= Geo.Thk(6,0,6,0),
				Margin			= Geo.Thk(0,0,3,0),
				Background		= mBgrd,
				HorizontalAlignment=HorizontalAlignment.Left,
				Tag				= eo,
				FontStretch		= mFontStretch,
				TextWrapping	= TextWrapping.Wrap,
				Width			= Math.Min(ftext.Width+12, It.Width),
				Height			= ftext.Height,
			};
			switch(eo)
			{case EOut.Detail:		label.Foreground = Brushes.Gray;		break;
			 case EOut.Error:		label.Background = FBrush.ErrorText;	label.Foreground = Brushes.White; break;
			 case EOut.Warning:		label.Background = FBrush.WarningText;	break;
			}
			return label;
		}
		/// <summary>This parses for an action link "*Folder/File*".</summary>
		private static void SetActionLink(TextBlock label, Action action)
		{	var text = label.Text;
			// The pattern is greedy and matches from the first asterisk to the last. For example,
			// "see *A/B* now" becomes the inlines "see ", a link reading A/B, and " now".
			var match = Regex.Match(text, @"\*.+\*");
			if(match.Success)
			{	label.Text = null;
				var run = new Run(match.Value[1..^1]);
				var link = new Hyperlink(run){Tag = action};
				link.Click += (s,e) => (s as Hyperlink)?.Tag.As<Action>()?.Invoke();
				label.Inlines.Add(text[..match.Index]);
				label.Inlines.Add(link);
				label.Inlines.Add(text[(match.Index+match.Value.Length)..]);
			}
		}
		private void Out(EOut eo, string fmt,params object[] args)
		{	fmt = fmt.XL();
			var now = DateTime.Now;
			var text = now.ToString("HH:mm  ") + string.Format(fmt, args);
			var label = MakeLabel(eo, text);
			// History line: the translated message type padded to 7 characters, " - ", then the
			// timestamped text.
			mHistory.Add(eo.XL().PadRight(7) + " - " + text);
			// A trailing Action argument turns the starred part of the text into a clickable link
			// that invokes it.
			if(args.Length > 0 && args[^1] is Action action)
				SetActionLink(label, action);
			mLabels.Add(Tuple.Create(label, DateTime.Now));
			mStack.Children.Add(label);
			if(!DoTrim())
				DoReposition();
		}
		/////////// Fields ////////////////////////////////////////////////////
		private static MConsole? sIt;
		private readonly StackPanel	mStack = new() {Margin = Geo.Thk(0)};
		private readonly List<Tuple<TextBlock, DateTime>> mLabels = new();
		private readonly System.Windows.Threading.DispatcherTimer mTimer = BA.MakeTimer(500, true);
		private readonly FontFamily mFont;
		private readonly FontWeight mFontWeight;
		private readonly FontStretch mFontStretch;
		private readonly Brush	 mBgrd;	//Background
		private readonly List<string> mHistory = new();
	}
}
