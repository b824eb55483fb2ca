/*
 * Builds a borderless message window, shows it through BA.RunDialog and returns the EResult chosen
 * by a button or key. Display fills in the owner, and the constructor lays out an icon on the
 * right, a heading on top, a button row at the bottom and the message lines in a scroll viewer,
 * then places the window near the mouse. Each button carries its EResult in Tag, which CloseMsgBox
 * copies to Result. OnKeyDown maps Escape and Enter to results using the style kept in mStyle.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace
Flux
{


public partial class MsgBox
	{
	private readonly EStyle mStyle;

		public static EResult	Display				(EStyle style,string caption,string text,System.Windows.Window owner=null)
								{
								if(owner==null) owner=BA.MainWin;

								var sk=new MsgBox(style,caption,text){Owner=owner};
								BA.RunDialog(sk);
								return sk.Result;
								}

		private MsgBox(EStyle style,string caption,string text)
			{
			mStyle=style;

			SizeToContent =System.Windows.SizeToContent.WidthAndHeight;
			WindowStyle	=System.Windows.WindowStyle.None;
			ResizeMode	=System.Windows.ResizeMode.NoResize;
			Background	=Theme.MsgBoxBgrd.ToBrush();
			var dpo=new DockPanel{LastChildFill=true,  MaxHeight=BA.MainWin.ActualHeight*0.8};

		//Icon.
			{
			var dp=dpo;
			// "!" is used only when the style is exactly OK or has the Exclaim bit; OK|Cancel gets
			// "?", while SaveDiscardCancel, which includes Exclaim, gets "!".
			var ch=mStyle==EStyle.OK||(mStyle&EStyle.Exclaim)!=0?"!":"?";
			var tb=UI.MakeTextBlock(ch,Theme.EFont.Title);
			tb.Foreground	=Color32.Gray(81).ToBrush();
			tb.FontSize		=96.0;
			dp.Add(tb.SetMargin(0,0,24,16),Dock.Right);
			}

		//Heading text.
			var fgrd=Theme.MsgBoxTextColor.ToBrush();
			{
			var tb=UI.MakeTextBlock(caption.XL(),Theme.EFont.Title);
			tb.Foreground=fgrd;
			var dp=dpo;
			dp.Add(tb.SetMargin(24,16,24,16),Dock.Top);
			}

		//Message text.
			var width=FX.BoostSession?400.0:512.0;
			// Each '\n'-separated line becomes its own wrapped TextBlock. Whitespace-only lines
			// become 10 px spacers, so "a\n\nb" shows a gap between a and b.
			var lines=text.Split('\n').ToList();
			var sp=new StackPanel();
			foreach(var k in lines)
				{
				if(k.Trim().Length==0)	sp.Add(new Border{Height=10});
				else
					{
					var tb=UI.MakeTextBlock(k);
					tb.TextWrapping=TextWrapping.Wrap; tb.MaxWidth=width; tb.Foreground=FBrush.NearWhite; tb.Margin=Geo.Thk(24,0,24,0);
					sp.Add(tb.SetMargin(24,0,24,0));
					}
				}

		//Buttons.
			var dp2=new DockPanel{LastChildFill=false,Margin=Geo.Thk(24,20,24,16)};
			// Buttons dock left in call order, so they appear as OK, Yes, No, Save, Discard,
			// Cancel; YesNoCancel sets both the YesNo and Cancel bits and gets three buttons.
			void acd(int id,bool def,EResult tag)
				{
				var bt=UI.MakeButton(id,def);
				bt.Width		=80;
				bt.Background	=fgrd;
				bt.SetMargin(0,0,8,0).Tag=tag;
				bt.Click		+=CloseMsgBox;
				dp2.Add(bt,Dock.Left);
				}

			if(style.HasFlag(EStyle.OK)) acd(129,true,EResult.OK);

			if(style.HasFlag(EStyle.YesNo))
				{
				acd(130,style.HasFlag(EStyle.DefaultYes),EResult.Yes);
				acd(131,style.HasFlag(EStyle.DefaultNo),EResult.No);
				}

			if(style.HasFlag(EStyle.SaveDiscard))
				{
				acd(739,false,EResult.Save);		//Save.
				acd(1159,false,EResult.Discard);	//Discard.
				}

			if(style.HasFlag(EStyle.Cancel)) acd(75,false,EResult.Cancel);

			// The button row is docked before the scroll viewer because LastChildFill stretches
			// the last child; capped at 80% of the main window height, long text scrolls while the
			// buttons stay visible.
			var dp3=dpo;
			dp3.Add(dp2,Dock.Bottom);
			dp3.Add(new ScrollViewer{Content=sp,BorderBrush=System.Windows.Media.Brushes.Transparent},Dock.Top);

			KeyDown		+=OnKeyDown;
			Content		=dpo;

			var si=dpo.Measure();
			var mp=BA.GetMousePos(null);
			var ss=UI.NudgeToAvoid(new Bound2(mp.X,mp.Y,mp.X+si.Width+20,mp.Y+si.Height+40));		//Pad with 10 px margin around window; dpo doesn't have visible margin.
			// Adding half of each padding (10 of 20, 20 of 40) centres the window inside the
			// padded rectangle returned by NudgeToAvoid.
			Left=ss.X+10;
			Top =ss.Y+20;
			}

		private void CloseMsgBox(object sender,System.Windows.RoutedEventArgs e)
			{
			// Only buttons made by acd subscribe here, and each is given an EResult Tag, so the
			// cast holds.
			Result=(EResult)((System.Windows.FrameworkElement)sender).Tag;
			Close();
			}

		private void OnKeyDown(object sender,KeyEventArgs e)
			{
			if(e.Key==Key.Escape)
				{
				// With neither Cancel nor YesNo, for example OK alone, Result stays unset and
				// Display returns 0.
				if			((mStyle&EStyle.Cancel)	!=0) Result=EResult.Cancel;
				else if		((mStyle&EStyle.YesNo)	!=0) Result=EResult.No;
				Close();
				}

			// Enter closes only for DefaultYes or OK styles; if both are set, OK wins, and
			// DefaultNo is ignored here.
			if(	e.Key==Key.Enter &&
				(mStyle&(EStyle.DefaultYes|EStyle.OK))!=0)
				{
				Result=(mStyle&EStyle.OK)!=0?EResult.OK:EResult.Yes;
				Close();
				}
			}

	/// <summary>
	/// Stays 0 until a button or key sets it.
	/// </summary>
	public	EResult	Result											{get;private set;}
	}
}
