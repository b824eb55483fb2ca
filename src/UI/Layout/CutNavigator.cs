/*
 * A side panel tied to one step collection shows the cut sequence in a table while open, and a
 * count of warned cut atoms while closed. Display keeps the current instance in a static field and
 * closes it before showing one for a different collection. Setting Open builds or tears down the
 * table and switches the current view model. The collapse button, the expand icon and the Z key
 * all reach it through ToggleOpenStateWithAnimation. Property changes on the collection refresh
 * the badge, and key input, registered only while loaded, drives the table.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using static Flux.UI;
using static Flux.WPFExtensions2;


namespace Flux
{
	public class CutNavigator : RightNavigator
	{
		/// <summary>
		/// The current instance, set by the constructor and cleared by Display when it switches to
		/// another collection.
		/// </summary>
		static CutNavigator? It;

		public readonly IStepCollection Tech;
		public SwitchVModel VModel = null!;

		/// <summary>
		/// Exists only while Open is true. The toolbar is collapsed otherwise, so its handlers
		/// dereference this with the null-forgiving operator.
		/// </summary>
		CutSeqTable? mTable;
		bool mOpen;
		StackPanel mPanel = null!;
		StackPanel mToolbarPanel = null!;
		Border mExpand = null!, mWarnings = null!;
		Image? mInterlockGlowImage, mInteractiveSeqGlowImage;

		public CutNavigator( IStepCollection tech )
		{
			It = this;
			Tech = tech;
			Tech.PWatch( TechPropChangedHandler );
			MakeContent();
			Loaded += ( s, e ) => OnLoaded();
			Unloaded += ( s, e ) => OnUnloaded();
		}

		/// <summary>
		/// Returns null when there is no app, and the existing instance when the collection is the
		/// same. With a null collection the old instance is closed and null is returned, because It
		/// was cleared.
		/// </summary>
		public static CutNavigator? Display( IStepCollection tech )
		{
			if ( UI.App == null ) return null;

			if ( It != null )
			{
				if ( It.Tech == tech ) return It;

				// Closing the table first lets it record its undo mark and detach before the
				// window goes away.
				It.Open = false;
				It.miManualClose = true;
				It.Tech.PUnwatch( It.TechPropChangedHandler );
				It.Close();
				It = null;
			}

			if ( tech != null )
				new CutNavigator( tech ).Show();

			return It;
		}

		public static void Collapse()
		{
			if ( It != null && It.Open )
				It.Open = false;
		}

		/// <summary>
		/// Rebuilds the table around a sequence change: close, run the callback, mark undo, then
		/// reopen so a fresh table reads the new order. Closing hides the interactive-sequence
		/// glow, so the earlier state is restored 100 ms later, if an instance still exists then.
		/// </summary>
		public static void Refresh( Action changeSeqCallback )
		{
			if ( It != null && It.Open )
			{
				var IsSeqOn = It.InteractiveSeqOn;
				
				It.Open = false;
				changeSeqCallback();
				Undo.Mark( 6471.XL() );
				It.Open = true;

				BA.After( 100, () =>
				{
					if ( It != null )
						It.InteractiveSeqOn = IsSeqOn;
				} );
			}
		}
		
		/// <summary>
		/// Pins the window's right edge to the main area's right edge, 200 units below its top.
		/// </summary>
		public static void SetWindowPos()
		{
			if ( It != null )
			{
				if ( Experimental.WindowMode )
				{
					It.Left = BA.MainWin.Left + BA.MainWin.ActualWidth - It.ActualWidth;
					It.Top = BA.MainWin.Top + 200;
				}
				else
				{
					It.Left = BA.RCMain.XMax - It.ActualWidth;
					It.Top = BA.RCMain.YMin + 200;
				}
			}
		}

		public bool InterlockOn
		{
			get => mInterlockGlowImage != null && mInterlockGlowImage.Visibility == Visibility.Visible;
		}
		
		public bool InteractiveSeqOn
		{
			get => mInteractiveSeqGlowImage != null && mInteractiveSeqGlowImage.Visibility == Visibility.Visible;
			
			// Keeps the glow image and the table's two flags in step. mTable must exist, so this
			// is only valid while open.
			set
			{
				if ( mInteractiveSeqGlowImage == null ) return;
				
				mInteractiveSeqGlowImage.Visibility = value ? Visibility.Visible : Visibility.Hidden;
				mTable!.VM.DrawInteractiveSeqAids = mTable.InteractiveSeqOn = value;
			}
		}

		public bool Open
		{
			get { return mOpen; }
			set
			{
				if ( mOpen != value )
				{
					mOpen = value;
					BHub.ClearSelection();

					if ( mOpen )
					{
						IStepCollection.CutSeqManager? seqMgr = null;
						
						// A ready sequence is opened directly. Otherwise the manager is built
						// under an hourglass and the warning count is reported once.
						if ( Tech.IsSequenceReady )
						{
							seqMgr = new IStepCollection.CutSeqManager( Tech );
						}
						else
						{
							using ( new Hourglass() )
								seqMgr = new IStepCollection.CutSeqManager( Tech );

							mContourPosCheckPredicate = null;
							// When the sheet does not fit the machine's machining bound, the
							// bounds are reset and each contour is also checked against them. The
							// predicate is kept for RefreshWarnings.
							if ( Tech is Layout layout && layout.Config.Machine.WillSheetFitInMachiningBound( layout.SheetSize ) == false )
							{
								layout.ResetSheetMachiningBounds();
								mContourPosCheckPredicate = layout.IsContourOutsideMachiningBound;
							}
							
							var nWarnings = Tech.Sequence.Count( x => x.GetWarnings( mContourPosCheckPredicate ) != null );
							if ( nWarnings > 0 )
								FX.Out( EOut.Warn, 6399, nWarnings );
						}

						// Clears atom selection before the table is built over the sequence.
						foreach ( var cutAtom in Tech.Sequence )
							cutAtom.IsSelected = false;
						
						mTable = new CutSeqTable( seqMgr );
						mPanel.Children.Add( mTable );
						mExpand.Child = Icon( "expand-right-gray" );
						SetView( mTable.VM );
						mToolbarPanel.Visibility = Visibility.Visible;
					}
					else
					{
						// An undo step is added only when the table reports changes. The glow is
						// then hidden so the next open starts with interactive sequencing off.
						if ( mTable!.Modified )
							Undo.Mark( 6471.XL() );
						
						mPanel.Children.Remove( mTable );
						mTable.Detach();
						mTable = null;
						mExpand.Child = Icon( "expand-left-gray" );
						SetView( null );
						mInteractiveSeqGlowImage!.Visibility = Visibility.Hidden;
						mToolbarPanel.Visibility = Visibility.Collapsed;
					}

					// While open, this always hides the badge.
					RefreshWarnings(); 
				}
			}
		}

		void OnLoaded()
		{
			KeyNotify.Listen( KeyNotify.EClient.CutNavigator, KeyWatch );
		}

		void OnUnloaded()
		{
			KeyNotify.StopListening( KeyWatch );
		}

		/// <summary>
		/// Sequences of 2000 or more atoms skip the slide animation. Before closing, the scene
		/// zooms to extents when the parts nearly fill the view. For example, a view 300 wide over
		/// parts 250 wide gives a ratio of 1.2, below 1.5, so it zooms. The panel then slides 190
		/// units right over 0.2 s before Open is cleared. Opening sets Open first, so the table
		/// exists while it slides in from 190.
		/// </summary>
		async void ToggleOpenStateWithAnimation()
		{
			if ( Open )
			{
				if ( Tech.Sequence.Length < 2000 )
				{
					var box = Tech.Bound;
					var uiBox = Lux.UIScene.Bound2;
					if ( uiBox.Contains( box ) && Math.Max( uiBox.Width / box.Width, uiBox.Height / box.Height ) < 1.5 )
						Lux.UIScene.ZoomExtents( 0.2 );

					var translate = new TranslateTransform();
					RenderTransform = translate;
					translate.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( 0, 190, new Duration( TimeSpan.FromSeconds( 0.2 ) ) ) );

					await Task.Delay( TimeSpan.FromSeconds( 0.2 ) );

					RenderTransform = null;
					Open = false;
				}
				else
				{
					Open = false;
				}
			}
			else
			{
				Open = true;

				if ( Tech.Sequence.Length < 2000 )
				{
					var translate = new TranslateTransform();
					RenderTransform = translate;
					translate.BeginAnimation( TranslateTransform.XProperty, new DoubleAnimation( 190, 0, new Duration( TimeSpan.FromSeconds( 0.2 ) ) ) );
				}
			}
		}

		/// <summary>
		/// Returns true when the key was handled. Space and the arrow keys act only while open, and
		/// Z toggles in either state.
		/// </summary>
		bool KeyWatch( Key key )
		{
			switch ( key )
			{
				case Key.Space:
					if ( Open )
					{
						mTable!.StartOrStopSim();
						return true;
					}
					return false;

				case Key.Left:
				case Key.Right:
				case Key.Up:
				case Key.Down:
					return Open && mTable!.OnArrowKeyPressed( key );

				case Key.Z:
					ToggleOpenStateWithAnimation();
					return true;
			}

			return false;
		}

		/// <summary>
		/// Publishes the view model as current, then adjusts the camera so the opened panel does
		/// not cover the parts.
		/// </summary>
		void SetView( VModel? vm )
		{
			VModel.CurrentVModel = vm;

			var b2 = Tech.Bound;
			var uiB2 = Lux.UIScene.Bound2;

			if ( vm == null )
			{
				if ( uiB2.Contains( b2 ) && Math.Max( uiB2.Width / b2.Width, uiB2.Height / b2.Height ) < 1.5 )
					Lux.UIScene.ZoomExtents( 0.2 );
			}
			else
			{
				var deadArea = (float) (250 / Lux.UIScene.PixelsPerMM);
				// Applies only when the parts' right edge lies inside the rightmost 250 pixels of
				// the view, measured in millimetres.
				if ( b2.XMax < uiB2.XMax && b2.XMax > uiB2.XMax - deadArea )
				{
					// vpFlap is the panel's 270 pixel share of the viewport. With vpFlap 0.2, XMin
					// 0, XMax 1000 and parts ending at 950, XMax grows by (950 + 200 - 1000) / 0.8
					// = 187.5 to 1187.5. Its last 20%, 237.5, then starts exactly at 950.
					var vpFlap = 270 / Lux.UIScene.Viewport.X;
					uiB2.XMax += (float) ( ( b2.XMax + vpFlap * uiB2.Width - uiB2.XMax ) / ( 1 - vpFlap ) );
					Lux.UIScene.ZoomRegion( uiB2, 0.2 );
				}
			}
		}

		void TechPropChangedHandler( object? sender, EProp prop )
		{
			// Only sequence, location and warning changes can alter the badge count. Other
			// properties are ignored.
			switch ( prop )
			{
				case EProp.Sequence:
				case EProp.Location:
				case EProp.WarningChanged:
					RefreshWarnings();
					break;
			}
		}

		/// <summary>
		/// Builds a horizontal panel whose first column holds the tab, the expand icon, the warning
		/// badge and the toolbar. The table is appended to its right when the panel opens.
		/// </summary>
		void MakeContent()
		{
			var panel = new StackPanel { Orientation = Orientation.Horizontal };
			Content = mPanel = panel;
			
			var buttonStyle = Theme.MsgBoxBgrd.ToBrush();
			var buttonPanel = new StackPanel();
			mPanel.Children.Add( buttonPanel );

			var button = new Border
			{
				CornerRadius = new( 8, 0, 0, 8 ),
				Padding = new( 0, 24, 0, 24 ),
				HorizontalAlignment = HorizontalAlignment.Right,
				ToolTip = 6064.XL().Render(),
				Background = buttonStyle
			};

			// Rotated 90 degrees so the label runs down the narrow tab.
			button.Child = new TextBlock
			{
				Text = 6414.XL(),
				FontSize = 24,
				Foreground = Brushes.White,
				Margin = new Thickness( 4, 0, -4, 0 ),
				FontStretch = FontStretches.Expanded,
				LayoutTransform = new RotateTransform( 90 )
			};
			
			button.MouseDown += ( a, b ) =>	ToggleOpenStateWithAnimation();
			
			buttonPanel.Children.Add( button );

			mExpand = new()
			{
				Child = Icon( "expand-left-gray" ),
				HorizontalAlignment = HorizontalAlignment.Center,
				Margin = new(2, 8, 2, 2),
			};
			mExpand.MouseDown += ( a, b ) => ToggleOpenStateWithAnimation();
			mExpand.ToolTip = 6064.XL().Render();
			buttonPanel.Children.Add( mExpand );

			mWarnings = new()
			{
				Background = FBrush.WarnCellSelected,
				Margin = new( 2, 4, 2, 2 ),
				Padding = new( 2 ),
				ToolTip = 6398.XL()
			};
			buttonPanel.Children.Add( mWarnings );
			// mWarnings must exist before this call, because RefreshWarnings sets its visibility
			// and child.
			RefreshWarnings();

			mToolbarPanel = new()
			{
				Margin = new( 0, 8, 0, 0 ),
				HorizontalAlignment = HorizontalAlignment.Center,
				Visibility = Visibility.Collapsed
			};
			buttonPanel.Children.Add( mToolbarPanel );

			var reset = Icon( "reverse" ).SetTooltip( 2579 );
			reset.Margin = new( 2, 2, 2, 3 );
			reset.MouseDown += ( a, b ) => mTable!.Reset();
			mToolbarPanel.Children.Add( reset );

			var expandAll = Icon( "expand-all" ).SetTooltip( 2580 );
			expandAll.Margin = new( 2, 3, 2, 3 );
			expandAll.MouseDown += ( a, b ) => mTable!.ExpandOrCollapse( true );
			mToolbarPanel.Children.Add( expandAll );

			var collapseAll = Icon( "collapse-all" ).SetTooltip( 2581 );
			collapseAll.Margin = new( 2, 3, 2, 3 );
			collapseAll.MouseDown += ( a, b ) => mTable!.ExpandOrCollapse( false );
			mToolbarPanel.Children.Add( collapseAll );

			// The interlock toggle exists only for FlatArranger collections. A blurred alpha-mask
			// copy behind the icon shows the on state, and each click flips it and pushes the
			// result to the table.
			if ( Tech is FlatArranger )
			{
				var toolTip = new Canvas { Margin = new( 2, 3, 2, 3 ), Background = Brushes.Transparent, Height = 16 }.SetTooltip( 6065 );
				toolTip.SetShowDuration( 15000 );

				mInterlockGlowImage = GetUIIcon( "link", 32, EIconStyle.AlphaMask ).ToImage( 16 );
				mInterlockGlowImage.Effect = new BlurEffect { Radius = Theme.IconGlowRadius };
				mInterlockGlowImage.Visibility = Visibility.Hidden;
				toolTip.Children.Add( mInterlockGlowImage );
				toolTip.Children.Add( GetUIIcon( "link", 32 ).ToImage( 16 ) );

				mToolbarPanel.Children.Add( toolTip );
				toolTip.MouseUp += ( a, b ) =>
				{
					mInterlockGlowImage.Visibility = mInterlockGlowImage.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
					mTable!.InterlockOn = InterlockOn;
				};
			}

			// Same glow-behind-icon pattern for interactive sequencing, toggled through
			// InteractiveSeqOn so the table flags follow.
			var seqToolTip = new Canvas { Margin = new( 2, 3, 2, 3 ), Background = Brushes.Transparent, Height = 16 }.SetTooltip( 6402 );
			seqToolTip.SetShowDuration( 15000 );

			mInteractiveSeqGlowImage = GetUIIcon( "sorting", 32, EIconStyle.AlphaMask	 ).ToImage( 16 );
			mInteractiveSeqGlowImage.Effect = new BlurEffect { Radius = Theme.IconGlowRadius };
			mInteractiveSeqGlowImage.Visibility = Visibility.Hidden;
			seqToolTip.Children.Add( mInteractiveSeqGlowImage );
			seqToolTip.Children.Add( GetUIIcon( "sorting", 32 ).ToImage( 16 ) );

			mToolbarPanel.Children.Add( seqToolTip );
			seqToolTip.MouseUp += ( a, b ) =>
			{
				InteractiveSeqOn = !InteractiveSeqOn;
			};
		}

		/// <summary>
		/// Counts atoms that report warnings, but only while closed and with a ready sequence. For
		/// example, three warned atoms show "3" in the badge, and zero hides it.
		/// </summary>
		void RefreshWarnings()
		{
			if ( Open == false && Tech.IsSequenceReady )
			{
				mContourPosCheckPredicate = null;
				if ( Tech is Layout layout && layout.Config.Machine.WillSheetFitInMachiningBound( layout.SheetSize ) == false )
				{
					layout.ResetSheetMachiningBounds();
					mContourPosCheckPredicate = layout.IsContourOutsideMachiningBound;
				}

				var count = Tech.Sequence.Count( x => x.GetWarnings( mContourPosCheckPredicate ) != null );
				
				if ( count > 0 )
				{
					mWarnings.Visibility = Visibility.Visible;
					mWarnings.Child = new TextBlock { Text = count.ToString() };
				}
				else
				{
					mWarnings.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				mWarnings.Visibility = Visibility.Collapsed;
			}
		}
		
		/// <summary>
		/// Null means warnings skip the machining-bound contour check. Both Open and
		/// RefreshWarnings recompute it before counting.
		/// </summary>
		Func<CutAtom, bool>? mContourPosCheckPredicate;
	}
}
