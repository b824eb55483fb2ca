/*
 * Base window for tool windows and dialogs. A subclass calls Init with a caption and an EFlag set,
 * which sets up chrome, background, placement, key handling, and an optional caption bar, menu,
 * close button and OK/Cancel row around the Panel property that holds the subclass's content.
 * Escape and Enter reach KeyWatch through KeyDown for modal windows and through a KeyNotify
 * listener otherwise. OnClosed detaches both and records an undo mark when Init was given an undo
 * description.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace
Flux
{

public class FXWindow
	:
	Window
{
/// <summary>
/// Bits combine freely; the entries from DefaultWin on are presets built from the single bits, and
/// DefaultWin differs from DefaultDlg only by Translucent.
/// </summary>
[Flags]
public enum			EFlag											: int
					{
					PosMemo			  =   1,
					SizeMemo		  =   2,
					Resizeable		  =   4,
					Translucent		  =   8,
					Menu			  =  16,
					NoMargin		  =  32,
					PositionToMouse	  =  64,
					SizeToContent	  = 128,
					DropShadow		  = 256,
					Transparent		  = 512,
					OKButton		  =1024,
					CloseOnEsc		  =2048,
					CloseOnEscLate	  =   1<<18,
					CloseOnEnter	  =4096,
					Modal			  =8192,
					Floating		  =1<<14,
					CancelButton	  =1<<15,
					CaptureScroll	  =1<<16,
					NoCloseBtn		  =1<<17,
					DefaultWin		  =(CloseOnEsc | PosMemo | SizeMemo | Resizeable | Translucent),
					DefaultDlg		  =(CloseOnEsc | PosMemo | SizeMemo | Resizeable),
					Size			  =(PosMemo | SizeMemo | Resizeable),					//Older names: a sizeable window that
					NeedResult		  =Modal,												//remembers its place, a dialog whose
					SimpleResult	  =(OKButton | CancelButton),							//result is awaited, OK and Cancel.
					}

			/// <summary>
			/// Stays null unless the Menu flag is set and a caption bar is built, which needs
			/// neither Transparent nor NoCloseBtn.
			/// </summary>
			protected Menu						Menu							{get;private set;}
		/// <summary>
		/// Set when the window closes through the close button, the Cancel button or Escape, so a
		/// subclass can tell a cancel from an OK.
		/// </summary>
		protected bool						Cancelled									=false;

		private EFlag						mFlags;
		private	string						mUndoDescription;

/// <summary>
/// mFlags is stored first because KeyWatch reads it later. OnClosed passes mUndoDescription to
/// Undo.Mark whenever it is non-null.
/// </summary>
protected		void						Init											(string caption,EFlag flags,Window? owner=null,object? undo=null)
						{
						mFlags=flags;																			//Remember this.
						mUndoDescription=undo.XL();

						var hm=flags.HasFlag(EFlag.NoMargin);
						var tp=flags.HasFlag(EFlag.Transparent);
						var ia=flags.HasFlag(EFlag.Translucent);
						var ft=flags.HasFlag(EFlag.SizeToContent);
						var pm=flags.HasFlag(EFlag.PosMemo);
						var zm=flags.HasFlag(EFlag.SizeMemo);
						var pp=flags.HasFlag(EFlag.PositionToMouse);
						var ds=flags.HasFlag(EFlag.DropShadow);
						var rs=flags.HasFlag(EFlag.Resizeable);
						var ce=flags.HasFlag(EFlag.CloseOnEsc);
						var mu=flags.HasFlag(EFlag.Menu);
						var ok=flags.HasFlag(EFlag.OKButton);
						var cl=flags.HasFlag(EFlag.CancelButton);
						var et=flags.HasFlag(EFlag.CloseOnEnter);
						var md=flags.HasFlag(EFlag.Modal);
						var fl=flags.HasFlag(EFlag.Floating);
						var nc=flags.HasFlag(EFlag.NoCloseBtn);

					//Controls.
						Owner				=owner??BA.MainWin;

						ResizeMode			=ResizeMode.NoResize;								//CanResize by default, override.
						ShowInTaskbar		=false;
						// Floating windows are neither focusable nor enabled, and they get no
						// preview key forwarding below.
						Focusable			=!fl;

						SnapsToDevicePixels	=true;
						WindowStyle			=WindowStyle.None;

						// Only modal windows activate when shown.
						ShowActivated		=md;
						IsEnabled			=!fl;

						if(md) Glob.ToolTipSrc=null;

					//Background.
						if(ia)
						{
						// WPF accepts AllowsTransparency only before the window is shown and only
						// with WindowStyle None, so Init must run before Show. Translucent wins
						// when Transparent is also set.
						AllowsTransparency	=true;
						Background			=FBrush.TranslucentBgrd;
						}
						else
						if(tp)
						{
						AllowsTransparency	=true;
						Background			=Brushes.Transparent;
						}
						else
						{
						Background			=FBrush.DlgBgrd;
						}

						if(ds) Effect=new DropShadowEffect{BlurRadius=2,ShadowDepth=4,Opacity=0.4};

						this.SetFont<FXWindow>();									//Init font & size.

						if(ft) SizeToContent=SizeToContent.WidthAndHeight;					//Auto resize.
						if(rs) this.Resizeable();											//Allow Mouse resizing of window.

						if(pp)																//Set window position.
						{
						// Placed at the mouse relative to the owner, or to the screen when the
						// owner is minimized, then moved 2 px right and down.
						var p=BA.GetMousePos(Owner.WindowState==WindowState.Minimized?null:Owner).ToPoint2()+Geo.V2(2,2);
						Left=p.X;
						Top=p.Y;
						}
						else
						FX.SetWindowPositionFromTopLeft(this,96,96);						//Set window position.

						// Runs after the default placement; zm decides whether the size is
						// remembered as well.
						if(pm) this.RememberPos(GetType().Name,zm);							//Remembers window pos.

					//WPF.
						BA.Post(()=>Focus());
						// Modal windows handle their own KeyDown; non-modal ones register KeyWatch
						// with KeyNotify, which OnClosed removes.
						if(et|ce)
						{
						if(md)
							KeyDown+=OnKeyDown;
						else
							KeyNotify.Listen(KeyNotify.EClient.Window,KeyWatch);
						}
						// Forwards keys to KeyNotify.Inject and marks those it reports as handled,
						// so they go no further in this window.
						if(!md && !fl) PreviewKeyDown+=OnPreviewKeydown;

					//Border.
						var bd=new Border{BorderBrush=FBrush.DlgBorder,BorderThickness=Geo.Thk(tp?0:1)};
						// Transparent windows get no border or margin; NoMargin leaves only a 4 px
						// top margin.
						var dp=new DockPanel{Margin=hm?Geo.Thk(0,4,0,0):Geo.Thk(tp?0:4)};
						bd.Child=dp;

						// The caption bar, and with it the close button, menu and caption, exists
						// only when the window is neither Transparent nor NoCloseBtn.
						if(!tp && !nc)
						{

					//Dock Panel for logo + caption bar.
						var dp1=new DockPanel{LastChildFill=false};
						dp.Add(dp1,Dock.Top);

					//Close button.
						var bt=new Border().Set(VerticalAlignment.Top).SetMargin(0,-4,-2,0);
						if(ce) bt.SetTooltip(175);
						if(hm) bt.Margin=Geo.Thk(0,-4,0,0);
						bt.MouseDown+=(a,b)=>
							{
							// WPF throws if DialogResult is set on a window not shown as a dialog,
							// so it is set only for modal windows.
							if(md) DialogResult=false;
							Cancelled=true;
							Close();
							};
					//Icon.
						var ic=UI.Icon("cancel").SetMargin(0,6,6,0);
						ic.Name="cCloseBtn";
						bt.Child=ic;
						dp1.Add(bt,Dock.Right);

					//Menu.
						if(mu)
						{
						Menu=new Menu{Background=Brushes.Transparent,HorizontalAlignment=HorizontalAlignment.Left,Margin=Geo.Thk(4,0,0,0)};
						dp1.Add(Menu,Dock.Left);
						Menu.SetFont<Menu>();
						}

					//Caption.
						if(!string.IsNullOrWhiteSpace(caption))
						{
						var tb=new TextBlock{Margin=Geo.Thk(12,6,0,8),Text=caption};
						tb.SetFont(Theme.EFont.Title);
						if(mu)
							{
							tb.Margin			=new Thickness{Left=12,Top=2,Right=12,Bottom=2};
							tb.HorizontalAlignment=HorizontalAlignment.Center;
							tb.VerticalAlignment=VerticalAlignment.Center;
							// With a menu, LastChildFill lets the caption, added last, fill the
							// space between the menu and the close button, centred.
							dp1.LastChildFill=true;
							}
						dp1.Children.Add(tb);
						}

						}

					//Buttons.
						if(ok || cl)
						{
						// Docked at the bottom before Panel is added, so Panel, the last child,
						// fills the remaining space.
						var dp2=new DockPanel{LastChildFill=false,Margin=Geo.Thk(4)};
						dp.Add(dp2,Dock.Bottom);

						if(ok)
							{
							var bt=MakeButton(129.XL()).SetMinWidth(80);
							// Setting DialogResult also closes a dialog; Close is called
							// explicitly as well.
							bt.Click+=(a,b)=>{DialogResult=true;Close();};
							dp2.Add(bt,Dock.Left);
							}

						if(cl)
							{
							var bt=MakeButton(75.XL()).SetMargin(6,0,0,0).SetMinWidth(80);
							bt.Click+=(a,b)=>{DialogResult=false;Cancelled=true;Close();};
							dp2.Add(bt,Dock.Left);
							}
						}

					//Panel.
						Panel.Margin=hm?Geo.Thk(0):Geo.Thk(tp?4:0);

						if(ok||cl) Panel.Margin=Geo.Thk(8,8,8,8);						//OK/Cancel overrides.

						dp.Children.Add(Panel);

					Content=bd;
						}

	private static	void						OnPreviewKeydown								(object sender,KeyEventArgs e)
						{
						if(KeyNotify.Inject(e.Key)) e.Handled=true;
						}

		protected static	Button				MakeButton										(object content)
						{
						// Both brushes are frozen, so they cannot be changed after creation.
						var bgrd=new SolidColorBrush(Color.FromArgb(0x40,255,255,255)); bgrd.Freeze();
						var foo=new SolidColorBrush(Color.FromArgb(0xff,0xb4,0xb4,0xbd)); foo.Freeze();

						return new Button
							{
							Content			=content,

							Background		=bgrd,
							BorderBrush		=foo,
							Padding			=Geo.Thk(8,0,8,0),
							};
						}

		protected static	Label				MakeLabel										(int n)
						{
						return new Label
							{
							Content				=n.XL(),
							Padding				=Geo.Thk(0,0,4,0),
							VerticalAlignment	=VerticalAlignment.Center,
							};
						}

		protected static	TreeView			MakeTreeView									()
						{
						return new TreeView
							{
							Background			=Brushes.Transparent,
							BorderThickness		=Geo.Thk(0),
							};
						}

                    protected override	void				OnClosed										(EventArgs e)
						{
						// Runs whatever flags were used; removing a KeyDown handler that was never
						// added has no effect.
						KeyNotify.StopListening(KeyWatch);
						KeyDown-=OnKeyDown;

						BA.MainWin.Focus();

						if(mUndoDescription!=null) Undo.Mark(mUndoDescription);
						base.OnClosed(e);
						}

		private				void				OnKeyDown										(object sender,KeyEventArgs e)
							=> KeyWatch(e.Key);

		/// <summary>
		/// Returns true when the key was handled and the window closed; subclasses can override it
		/// to handle more keys.
		/// </summary>
		protected virtual	bool				KeyWatch										(Key key)
						{
						if(key==Key.Escape && mFlags.HasFlag(EFlag.CloseOnEsc))
							{
							if(mFlags.HasFlag(EFlag.Modal)) DialogResult=false;
							Cancelled=true;
							Close();
							return true;
							}

						if(key==Key.Return && mFlags.HasFlag(EFlag.CloseOnEnter))
							{
							DialogResult=true;
							Close();
							return true;
							}

						return false;
						}

        /// <summary>
        /// Created when the window is constructed, so a subclass can fill it before or after Init,
        /// which adds it to the layout.
        /// </summary>
        protected	DockPanel							Panel										{get;}													//Override now, w/o having to re-create a window class.
						=new();
		}
}
