/*
 * Shows the stages of an ISimRoot in one borderless window: a row of numbered stage badges, a
 * strip coloured by section, a grid of per-stage status cells, a slider and transport buttons.
 * Display closes any earlier window before opening a new one, and the static mIt holds the latest
 * instance for the static members. Rebuild builds the whole visual tree from mRoot.IStages.
 * UpdateStatusMatrix fills in cell colours, icons and per-stage severities, and
 * HighlightCurrentStage marks the current and selected stages and scrolls them into view. Loading
 * subscribes to root property changes and key notifications, and unloading removes them and stops
 * playback, which runs through the NextFrame render callback.
 */
using static System.Math;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Immutable;
using System.Collections.Generic;
using Color = System.Windows.Media.Color;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Flux
{
	[PStatic] public class Navigator : Window {

		/// <summary>
		/// Does nothing without a UI app or when this root is already shown. Otherwise it closes
		/// the existing window first, so passing null only closes it.
		/// </summary>
		public static void	Display(ISimRoot root) {
			if (UI.App == null)		return;
			if (mIt != null) {
				if (mIt.Root == root)	return;
				// Set before Close because the Closing handler cancels any close that lacks this
				// flag.
				mIt.mManualClose = true;
				mIt.Close();
				mIt = null;
			}
			if (root != null) {
				new Navigator (root).Show();
			}
		}

		public ISimRoot	Root => mRoot;

		ISimRoot 		mRoot;
		/// <summary>
		/// ImmutableArray equality compares the underlying array, so a new stage array from the
		/// root is detected by != and triggers a Rebuild.
		/// </summary>
		ImmutableArray<ISimStage>	mStages = ImmutableArray<ISimStage>.Empty;
		UniformGrid		mSetups;
		/// <summary>
		/// Screen rectangle currently registered with UI as an avoid rect; Empty means none is
		/// registered.
		/// </summary>
		Bound2			mAvoidRect = Bound2.Empty;
		int				mLeft;
		/// <summary>
		/// Static, so the playback speed chosen on the speed slider carries over across rebuilds
		/// and new windows; NextFrame multiplies by it.
		/// </summary>
		[PStatic] public static double SimSpeed = 1;

		/// <summary>
		/// -1 means no value yet, so the first MaxSeverity assignment only records a baseline.
		/// </summary>
		int				mMaxSeverity		= -1    ;
		bool			mUnloaded;
		SolidColorBrush mBgrdBrush;
		Image[]			mLeftImg, mRightImg;
		string[]		mLeftIcon, mRightIcon;
		List<Border>	mBendBoxes			= new()	;
		Border[,]		mCellBox;
		string[,]		mCellIcon;
		/// <summary>
		/// Used in turn, by section id modulo 4, for sections that are not a Color32.
		/// </summary>
		static Brush[]	sSetupBrush			= new [] {
						BA.Clr(0x80C00000).ToBrush(),
						BA.Clr(0x800000C0).ToBrush(),
						BA.Clr(0x80008000).ToBrush(),
						BA.Clr(0x80A000A0).ToBrush() };
		Slider			mSlider;
		bool			mManualClose;

		/// <summary>
		/// mIt is assigned before Rebuild. mGridVisible starts false, so the status grid is first
		/// built collapsed. The background brush stays almost invisible until the mouse enters.
		/// </summary>
		Navigator(ISimRoot root) {
			mRoot		= root;
			mIt			= this;
			Name		= nameof(Navigator);
			WindowStyle	= WindowStyle.None;
			Owner		= BA.MainWin;
			ShowInTaskbar = false;
			ResizeMode	= ResizeMode.NoResize;
			SnapsToDevicePixels =
			Focusable	= AllowsTransparency = true;
			SizeToContent = SizeToContent.WidthAndHeight;
			Background	= mBgrdBrush = new(Theme.ScreenBgrd.ToColor());
			mBgrdBrush.Opacity = 0.02;
			MouseEnter	+= (s,e) => mBgrdBrush.Opacity = 0.8;
			MouseLeave	+= (s,e) => mBgrdBrush.Opacity = 0.02;
			PreviewKeyDown += (s,e) => { 
				if (KeyNotify.Inject(e.Key))	
					e.Handled = true;
				};
			// Closes from outside Display are cancelled, so the window stays open.
			Closing		+= (s,e) => { if (!mManualClose) e.Cancel = true; };
			Loaded 		+= (s,e) => OnLoaded();
			Unloaded	+= (s,e) => OnUnloaded();
			Content		= mPanel;
			Rebuild();
			SetWindowPos();
		}

		int		LeftCell { 
			get => mLeft;
			// The valid range is 0 to mCols - mColsVisible. Rebuild caps mColsVisible at mCols, so
			// the upper bound is never negative. Example: 20 stages with 12 visible gives 0..8.
			set {
				// clamp
				mLeft = value.Clamp(0, mCols - mColsVisible);
				// All three viewers get the same pixel offset, which keeps the numbers, the
				// section strip and the grid columns aligned.
				int x = mLeft * mcxBox;
				mSVNums.			ScrollToHorizontalOffset(x);
				mSVGrid.			ScrollToHorizontalOffset(x);
				mSVBSIndicator.		ScrollToHorizontalOffset(x);
				mLArrow.Visibility =  mLeft > 0					? Visibility.Visible : Visibility.Hidden;
				// An arrow shows only while there are hidden columns in its direction, so at mLeft
				// 8 in the example above the right arrow hides.
				mRArrow.Visibility = (mLeft < mCols - mColsVisible) ? Visibility.Visible : Visibility.Hidden;
			}
		}

		/// <summary>
		/// Pages by one less than the visible count, keeping one column of overlap. With 12 visible
		/// it moves 11 columns per step, and the LeftCell setter clamps the result.
		/// </summary>
		void	DoScroll(int delta) {
			LeftCell += delta * (mColsVisible - 1);
		}

		//----------------------------
		// Navigation
		//
		void HighlightCurrentStage() {
			if (mStages != mRoot.IStages)	// probably got SimRebuild
				Rebuild();

			// Draw a border around current stage
			bool noGrid = !mGridVisible;
			// When the grid is hidden or the section strip shows, the badges get a bottom border
			// to close off the row.
			if (mSetups.Visibility == Visibility.Visible)
				noGrid = true;

			var thk = Geo.Thk(1,0,1, noGrid?1:0);
			int current = mRoot.Frame.Stage;
			int sel = mRoot.Frame.Stage;
			var selStages = mRoot.SelStages;
			for (int i=0; i<mBendBoxes.Count; i++) {
				var b		= mBendBoxes[i];
				b.BorderThickness = thk;
				b.BorderBrush = i == current ? FBrush.CellBorder : Brushes.Transparent;
				int severity = mSeverity[i];
				bool sel2 = selStages.Contains(i);
				// Background combines severity with selection; a severity outside 0..2 leaves the
				// background as it was.
				switch(severity) {
				case 0  :	b.Background = sel2 ? FBrush.CellSelected		: Brushes.Transparent;	break;
				case 1  :	b.Background = sel2 ? FBrush.WarnCellSelected	: FBrush.WarnCell;		break;
				case 2  :	b.Background = sel2 ? FBrush.ErrorCellSelected	: FBrush.ErrorCell;		break;
				}
				b.BorderBrush = i == sel ? FBrush.CellBorder : Brushes.Transparent;
			}
			while (current < LeftCell)						DoScroll(-1);
			while (current > LeftCell + mColsVisible - 1)	DoScroll(1);
		}

		void Rebuild() {
			// Builds every child from scratch. Rows are the distinct cell names of all stages,
			// sorted, so a stage lacking a name leaves an empty badge in that row.
			mPanel.Children.Clear();
			mStages		= mRoot.IStages;
			mCols		= mStages.Length;
			mRows		= mStages.SelectMany(a=>a.Cells).Select(a=>a.Name).Distinct().OrderBy(a=>a).ToArray();
			double cxName	= mRows.MaxOrDefault((a) => UI.MakeTextBlock(a.XL()).Measure().Width).Round();
			cxName		   += 8;	// Misc padding
			Size sizeSlot 	= UI.MakeTextBlock("99").Measure();	// cell for navigator "99"
			// The slot width is the width of "99" plus 6, and never less than 40.
			int	cxSlot		= mcxBox = (int)Max(sizeSlot.Width.Round() + 6, 40);	// round for rounding errors
			double cy		= sizeSlot.Height.Round() + 2;	// round for rounding errors
			if (Experimental.WindowMode) {
				// The visible count is the main width minus 400, 150 and both name columns,
				// divided by slot width plus 1, then clamped. Example: width 1600, cxName 100 and
				// slot 40 give 850/41 = 20.7, which truncates to 20.
				mColsVisible	= (int)((BA.MainWin.ActualWidth - 400 - 150 - 2*cxName) / (cxSlot+1)).Clamp(3, 50);
			}
			else
				mColsVisible	= (int)((BA.RCMain.Width - 400f - 150f - 2*cxName) / (cxSlot+1)).Clamp(10, 30);
			if (mColsVisible > mCols)
				mColsVisible = mCols;
			if(mCols < 5) { // to center schedule
				// Widens both name columns so a short schedule sits centred. Example: 3 stages
				// with a slot of 40 add (5-3)*40/2 = 40.
				cxName += (5-mCols) * cxSlot/2;
			}

			// Create the badges with the bending operation numbers
			var stackNums				= new StackPanel{ Orientation = Orientation.Horizontal };
			mSVNums						= MakeScrollViewer(stackNums);
			// Set directly rather than through LeftCell, since the new scroll viewers already
			// start at offset 0.
			mLeft						= 0;
			mBendBoxes.Clear();
			mLeftImg					= new Image[mCols];
			mRightImg					= new Image[mCols];
			mLeftIcon					= new string[mCols];
			mRightIcon					= new string[mCols];
			for (int i=0; i<mCols; i++) {
				string tag				= mStages[i].NavTag;
				// The -1 left margin on every badge but the first makes neighbouring borders
				// overlap into one-pixel lines, and the +1 width makes up for it. Tag holds the
				// stage index that the click and tooltip handlers read.
				Border box				= new() { Width=cxSlot+1, Height=sizeSlot.Height+3, ToolTip="", 
						  				  Margin=Geo.Thk(i==0 ? 0 : -1, 0,0,0), Tag=i,
										  BorderThickness = Geo.Thk(1, 0,1,0)};
				
				box.ToolTipOpening		+= OnStageTooltip;
				var ks					= UI.MakeTextBlock(tag).Set(HorizontalAlignment.Center).Set(VerticalAlignment.Top);
				var canvas				= new Canvas();
				var size				= ks.Measure();	// measure text
				canvas.Add(ks, (box.Width-size.Width)/2-1, 0);
				var img					= new Image() { Width=12, Height=12 };
				mLeftImg[i]				= img;
				canvas.Add(img, 2, box.Height-13);
				img						= new Image() { Width=12, Height=12 };
				mRightImg[i]			= img;
				canvas.Add(img, box.Width-14, box.Height-13);
				box.Child				= canvas;
				mBendBoxes.Add(box);
				new LongClick(box, OnDragCurrentBend, OnSetCurrentBend, true);
				stackNums.Children.Add(box);
			}

			// Create the left/right arrows which will be fixed on the sides
			var stackArrows		= new StackPanel{ Orientation = Orientation.Horizontal };
			mLArrow				= new Border				{ Width=cxName, Visibility = Visibility.Hidden, Child=UI.Icon("expand-left-gray" ).Set(HorizontalAlignment.Right).SetMargin(0,0,6,0) };
			mLArrow.SetTooltip(935).MouseDown	+= (s,e) => { DoScroll(-1); };
			// The left arrow starts hidden because scrolling starts at column 0.
			mRArrow				= new Border				{ Width=cxName, Visibility = mColsVisible >= mCols ? Visibility.Hidden : Visibility.Visible, Child=UI.Icon("expand-right-gray").Set(HorizontalAlignment.Left).SetMargin(6,0,0,0) };
			mRArrow.SetTooltip(936).MouseDown	+= (s,e) => { DoScroll(+1); };

			stackArrows	.Add(mLArrow).Add(mSVNums).Add(mRArrow);
			mPanel		.Add(stackArrows);

			// the setup indicator under the Navigator
			mSetups		= new UniformGrid{ Columns = mCols, Rows = 1, Margin = Geo.Thk(1)};
			for (int i=0; i<mCols; i++)
				 mSetups.Add(new Border{ Width=mcxBox, Height=6});
			mSVBSIndicator = MakeScrollViewer(mSetups);
			mPanel		.Add(mSVBSIndicator);

			// Create the badges with the status data - Create 3 grids for arrows/icons - middle one scrolls
			var arrowGrid		= new Grid();
			var cellGrid		= new Grid();
			var arrowGrid2		= new Grid();
			arrowGrid		.AddColumn(cxName);
			arrowGrid2		.AddColumn(cxName);
			// The first column is one pixel wider because only it draws a left border.
			for (int i=0; i<mCols; i++)	
				 cellGrid.AddColumn(cxSlot+(i==0?1:0));

			// Create badges with the condition name on left
			mCellBox		= new Border[mRows.Length, mCols];
			mCellIcon		= new string[mRows.Length, mCols];
			mSeverity		= new int[mCols];
			for (int j=0; j<mRows.Length; j++) {
				arrowGrid.AddRow(cy);
				arrowGrid2.AddRow(cy);
				cellGrid.AddRow(cy);
				Border b	= new() { Child = UI.MakeTextBlock(mRows[j].XL()).Set(VerticalAlignment.Center).Set(TextAlignment.Right).SetMargin(0,0,4,0) };
				arrowGrid.Add(b, j,0);
				// Only the top row draws a top edge and only the first column a left edge, so
				// shared edges are drawn once.
				int firstLine = (j==0) ? 1 : 0;

				for (int i=0; i<mCols; i++) {
					int firstCol = (i==0) ? 1 : 0;
					// Tag packs the row into the high 16 bits and the stage into the low 16.
					// Example: row 2, stage 5 gives 131077, which GetSimCell unpacks. The "?"
					// ToolTip is replaced when the tooltip opens.
					Border badge = new() { BorderBrush=FBrush.CellBorder, BorderThickness=Geo.Thk(firstCol,firstLine,1,1),
										   Tag = (j<<16) + i, ToolTip = "?"};
					badge		.ToolTipOpening	+= OnCellTooltip;
					badge		.MouseDown		+= OnCellClicked;
					mCellBox	[j,i]			 = badge;
					cellGrid	.Add(badge, j,i);
				}
			}

			mSVGrid = MakeScrollViewer(cellGrid);
			mGridBand		= new() { Orientation = Orientation.Horizontal };
			mGridBand		.Add(arrowGrid)	.Add(mSVGrid)	.Add(arrowGrid2);
			// mGridVisible is not reset here, so the grid keeps its collapsed or expanded state
			// across rebuilds.
			mPanel			.Add(mGridBand.Show(mGridVisible));
			// With fewer than 5 stages the name columns were already widened to centre the grid,
			// so the margin is dropped.
			int marg		= mCols < 5 ? 0 : (int)cxName;	// so slider aligns to grid
			// The slider and button tray start fully transparent; OnMouseEnter fades them in.
			mSlider			= new NavSlider(mRoot) { Orientation=Orientation.Horizontal, Margin = Geo.Thk(marg, 8, marg, 0), 
										Opacity=0, Minimum=0, Focusable=false,
										AutoToolTipPrecision=10,
										Template = UI.App.Resources["BendNavSliderTemplate"] as ControlTemplate,
										AutoToolTipPlacement=AutoToolTipPlacement.TopLeft};
			mPanel			.Add(mSlider);


			// Toggle/Transport buttons
			var buttonTray	= new Grid { Margin = Geo.Thk(marg,0,marg,0), Opacity=0 };
			mButtonTray		= buttonTray;
			buttonTray		.AddColumn(1,GridUnitType.Star)
							.AddColumn(16)
							.AddColumn(1,GridUnitType.Star);

			var buttonPanel	= new StackPanel{ Orientation = Orientation.Horizontal };
			mPlay			= new Border { Child=UI.Icon("play"						 ), }.SetMargin(0,3,0,0).SetTooltip(619);
			mStop			= new Border { Child=UI.Icon("stop"						 ), }.SetMargin(2,3,0,0).SetTooltip(55);
			mRewind			= new Border { Child=UI.Icon("skip-to-start"			 ),  }.SetMargin(2,3,0,0).SetTooltip(56);
			mNextPose		= new Border { Child=UI.Icon("play-one"					 ),  }.SetMargin(8,3,0,0).SetTooltip(5063);
			mPrevPose		= new Border { Child=UI.Icon("reverse-play-one"			 ),  }.SetMargin(2,3,0,0).SetTooltip(5064);

			// Robotic BendTech roots add extra text to the step tooltips.
			if (mRoot is BendTech rs && rs.Robotic) {
				mNextPose.ToolTip	= Markdown.Render(5063.XL() + "\n" + 4265.XL());
				mPrevPose.ToolTip	= Markdown.Render(5064.XL() + "\n" + 4265.XL());
			}

			mPlay			.MouseDown += OnTransport;
			mStop			.MouseDown += OnTransport;
			mRewind			.MouseDown += OnTransport;
			mNextPose		.MouseDown += OnTransport;
			mPrevPose		.MouseDown += OnTransport;

			buttonPanel		.Add(mPlay)
							.Add(mStop)
							.Add(mRewind)
							.Add(mPrevPose)
							.Add(mNextPose);

			buttonTray		.Add(buttonPanel,0,0);

			mExpand			= new Border { Child=UI.Icon("expand-down-gray"	 ) };
			mExpand.ToolTip	= Markdown.Render(57.XL());

			mExpand			.MouseDown += (s,e) => { OnToggleGridVisible(); };

			buttonTray		.Add(mExpand,0,1);

			// Starts from the static SimSpeed and writes every change back to it.
			SpeedSlider slider = new SpeedSlider() { 
				Minimum=0.3, Maximum=3, Value=SimSpeed, 
				Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, 
				HorizontalAlignment = HorizontalAlignment.Right,
				Focusable = false, Margin=Geo.Thk(0,6,0,0), Width=85};
				slider.SetTooltip(937).ValueChanged += (s, e) => SimSpeed = slider.Value;
			buttonTray		.Add(slider,0,2);
			mPanel			.Add(mButtonTray);

			// The first status fill is deferred through BA.Post rather than run inline.
			BA.Post(() => UpdateStatusMatrix());
        }

		ScrollViewer MakeScrollViewer(UIElement child) =>
			new() { Width = mcxBox * mColsVisible+1, Focusable = false, ClipToBounds=true,
				Content=child,
				CanContentScroll = false,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden };

		/// <summary>
		/// Both window-mode branches rebuild, so the visible column count follows the main window
		/// width. The other mode only moves the window relative to BA.RCMain.
		/// </summary>
		public static void	SetWindowPos()	{ 
			if (mIt == null)					return;
			if (Experimental.WindowMode) {
				if (BA.MainWin.WindowState == WindowState.Maximized && mIt.ActualHeight != 0) {
					mIt.Top		= mIt.Top + 7;
					mIt.Rebuild();
				} else {
					mIt.Left = BA.MainWin.Left + 400;
					mIt.Top = BA.MainWin.Top;
					mIt.Rebuild();
				}
			} else {
				mIt.Left	= BA.RCMain.XMin + 400;
				mIt.Top		= BA.RCMain.YMin;
			}
		}
		/// <summary>
		/// Removes the old rectangle before adding the new one, so this window keeps at most one
		/// registered. Passing Empty only removes.
		/// </summary>
		void	SetAvoidRect(Bound2 b) {
			if (!mAvoidRect.IsEmpty)
				UI.RemoveAvoidRect(mAvoidRect);
			var b2 = mAvoidRect		= b;
			if (!b2.IsEmpty)
				UI.AddAvoidRect(mAvoidRect);
		}
		void	SetAvoidRect() {
			try {
				// PointToScreen throws when the window is not connected to a presentation source;
				// the catch skips the update in that case.
				var topLeft = PointToScreen(new Point(0,0));
				var botRight = PointToScreen(new Point(ActualWidth,ActualHeight));
				SetAvoidRect(new(topLeft.X, topLeft.Y, botRight.X, botRight.Y));
				// Gives keyboard focus back to the main window.
				BA.MainWin.Focus();
			} catch(Exception ) {
			}
		}

		// Returns true if a warning or error condition is detected
		bool UpdateStatusMatrix() {
			if (mStages != mRoot.IStages)	// probably got SimRebuild
				Rebuild();

			var sections		= mStages.Select(a => (object)a.Section).ToList();
			Dictionary<object,int> sectionID = new();
			int maxSeverity = 0;
			for (int stage = 0; stage < mCols; stage++) {
				int severity			= 0;
				var nstage				= mStages[stage];
				var icon				= nstage.LeftIcon;
				if (icon != mLeftIcon[stage])
					mLeftImg[stage].Source = UI.GetUIIcon(mLeftIcon[stage] = icon);
				icon					= nstage.RightIcon;
				if (icon != mRightIcon[stage])
					mRightImg[stage].Source = UI.GetUIIcon(mRightIcon[stage] = icon);

				for (int r = 0; r < mRows.Length; r++) {
					var cell			= nstage.Cells.FirstOrDefault(a=> a.Name == mRows[r]);
					Border b			= mCellBox[r, stage];
					int csev			= cell?.Severity ?? 0;
					severity			= Math.Max(severity, csev);
					b			.Background = csev switch { 1 => FBrush.WarnCell, 2 => FBrush.ErrorCell, _ => Brushes.Transparent };
					icon				= cell?.Icon;
					if (icon != mCellIcon[r,stage])
						b.Child			= UI.Icon(mCellIcon[r,stage] = icon);
				}
				mSeverity[stage]		= severity;
				maxSeverity				= Math.Max(maxSeverity, severity);
				int secID				= -1;
				object section			= nstage.Section;
				// Neighbours are compared with object.Equals, so a run of equal sections forms one
				// strip with rounded ends. Example: sections A, A, B give stage 0 first, stage 1
				// last and stage 2 both.
				bool first				= stage == 0 || !object.Equals(sections[stage-1], section);
				bool last				= stage == mCols-1 || !object.Equals(sections[stage+1], section);
				// Ids are given in first-seen order and null sections get none. A and B above get
				// ids 0 and 1, so brushes 0 and 1.
				if (section != null && !sectionID.TryGetValue(section, out secID))
					sectionID[section]		= secID = sectionID.Count;

				// mSetups only visible if there is more than one section
				Border setup = (Border)mSetups.Children[stage];
				setup		.CornerRadius	= new(first ? 3 : 0, last ? 3 : 0, last ? 3 : 0, first ? 3 : 0);
				// One pixel is taken off for each margin side, so the total stays mcxBox.
				setup		.Width			= mcxBox - (first ? 1 : 0) - (last ? 1 : 0);
				setup		.Margin			= Geo.Thk(first ? 1 : 0, 0,last ? 1 : 0, 0);
				if (secID < 0)
					 setup	.Background		= null;
				else if (section is Color32 c)
					 setup	.Background		= c.ToBrush();
				else setup	.Background		= sSetupBrush[secID % 4];
				// Counts distinct non-null sections seen so far, so after the loop the strip shows
				// only when there are at least two.
				mSetups		.Visibility 	= sectionID.Count > 1 ? Visibility.Visible: Visibility.Collapsed;
			}
			HighlightCurrentStage();
			MaxSeverity					= maxSeverity;
			return maxSeverity > 1;
		}

		/// <summary>
		/// Fires EProp.Status on PartEditor.Current when the value changes. It expands the grid
		/// only on a change from 0 to a positive value while the grid is hidden; the first
		/// assignment never does.
		/// </summary>
		int MaxSeverity {
			set {
				if (mMaxSeverity == -1)
					mMaxSeverity = value;
				bool popup = mMaxSeverity == 0 && value > 0;
				if (mMaxSeverity != value) {
					mMaxSeverity = value;
					PartEditor.Current.PFire(EProp.Status);
				}

				// Popup
				if (popup && !mGridVisible)
					OnToggleGridVisible();
			}
		}

		bool KeyWatch(Key key) {
			switch(key) {
			case Key.PageUp		:
			case Key.PageDown	:
				var ss		= mStages.Length;
				var cur		= mRoot.Frame.Stage;
				if (ss > 1) {
					// Wraps around. Example: 4 stages, stage 0 and PageUp give (0-1+4)%4 = 3. With
					// one stage the key is still consumed.
					cur		= (cur + (key == Key.PageUp ? -1 : 1) + ss) % ss;
					mRoot.Frame	= new(cur);
				}
				break;
			case Key.Left:		OnTransport(mPrevPose,null);    break;
			case Key.Right:		OnTransport(mNextPose,null);    break;
			case Key.Space:
				// Returning false lets Shift-Space reach other listeners.
				if (UI.ShiftPressed) return false; // Do not block Shift-Space
				if (mPlaying)			OnTransport(mStop,null);
				else					OnTransport(mPlay,null);
				break;
			case Key.Z :			OnToggleGridVisible();		    break; 
			// Unhandled keys return false, so they are not consumed.
			default : return false;
			}
			return true;
		}

		void	NextFrame(double elapsedSeconds) {
			double lie = mSlider.Value;
			// The slider value is advanced by elapsed time times 3 times SimSpeed. Example: 0.016
			// s at speed 1 adds 0.048.
			double nextLie = lie + elapsedSeconds * 3 * SimSpeed;	// Play at 3x realtime
			if (nextLie <= mSlider.Maximum) {
				mSlider.Value = nextLie;
			} else {
				// go to the next step if there is one
				int	stage = mRoot.Frame.Stage;
				// Past the slider maximum, playback moves to step 0 of the next stage, or stops
				// after the last stage.
				if (stage < mStages.Length-1)
					 mRoot.Frame = new(stage+1,0,0);
				else OnTransport(mStop,null);
			}
		}

		void	OnCellTooltip(object sender, ToolTipEventArgs e){
			Border b	= (Border)sender;
			var cel		= GetSimCell(b);
			if (cel != null)
				 b.ToolTip		= cel.Tooltip;
			else e.Handled		= true;

		}
		void	OnCellClicked(object sender, MouseButtonEventArgs e){
			Border b	= (Border)sender;
			var cel		= GetSimCell(b);
			cel?.OnClick();
		}

		ISimCell GetSimCell(Border b) {
			int tag		= (int)b.Tag;
			var nstage	= mStages[tag & 0x0000ffff];
			// Returns null when the stage has no cell for that row.
			return nstage.Cells.FirstOrDefault(a => a.Name == mRows[tag >> 16]);		// first one, typically only one record in a badge
		}


		void	OnDragCurrentBend(object sender) {
			var sa = mRoot.DragStages;
			// No drag without drag stages or while simulating, and none if capturing the mouse for
			// the subtree fails.
			if (sa.IsBlank() || FX.Simulating)
				return;
			if (!Mouse.Capture(this, CaptureMode.SubTree))
				 return;

			new NavStageDragger(this, mBendBoxes, mcxBox);
		}

		void	OnSetCurrentBend(object sender) {
			var box		= (Border)sender;
			int index	= (int)box.Tag;			// stage #

			// Clicking the only selected stage again invokes the stage's own action
			var stage	= mStages[index];
			var sels	= mRoot.SelStages.ToArray();
			// A click on the only selected stage runs that stage's OnClick instead of changing the
			// frame or the selection.
			if (sels.Length == 1 && sels[0] == index ) {
				stage.OnClick();
				return;
			}

			// Clear the selection if single-clicked, vs appended if shift-clicked
			var selList	= sels.ToList();
			mRoot.Frame	= new(index);
			// Shift or Ctrl toggles the stage's membership; a plain click replaces the selection.
			// An empty result is never written back.
			if (UI.ShiftPressed || UI.CtrlPressed) {
				if (selList.Contains(index))
					 selList.Remove(index);
				else selList.Add(index);
			} else {
				selList.Clear();
				selList.Add(index);
			}

			if (selList.Count > 0) {
				mRoot.SelStages	= selList.ToArray();
				HighlightCurrentStage();
			}
		}

		protected override void	OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
			// Runs when the slider fade finishes, so the button tray fades in after it.
			var thornBroke = new Action(()=> {
				UI.AnimateProps(mButtonTray, 0.2, null, UIElement.OpacityProperty, 1.0);
			});
			UI.AnimateProps(mSlider, 0.2, thornBroke, UIElement.OpacityProperty, 1.0);
			// Brings the background colour to alpha 216; the MouseEnter and MouseLeave handlers
			// set the brush opacity separately.
			UI.AnimateProps(mBgrdBrush, 0.2, null, SolidColorBrush.ColorProperty, Theme.ScreenBgrd.WithAlpha(216).ToColor());
		}
		
		protected override void	OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
			UI.AnimateProps(mButtonTray, 0.2, null, UIElement.OpacityProperty, 0.0);
			UI.AnimateProps(mSlider, 0.2, null, UIElement.OpacityProperty, 0.0);
		}

		void	OnLoaded() {
			mRoot.PWatch(OnPropChanged);
			KeyNotify.Listen(KeyNotify.EClient.Navigator, KeyWatch);
			// The deferred work checks mUnloaded so it does nothing after unloading. It expands
			// the grid when there are errors and no modal dialog is open, then registers the avoid
			// rect.
			BA.After(1, () => { 
				if (!mUnloaded) {
					if (UpdateStatusMatrix() && !BA.IsModalDlgOpen)
						OnToggleGridVisible();
					try {
						var topLeft = PointToScreen(new Point(0,0));
						var botRight = PointToScreen(new Point(ActualWidth,ActualHeight));
						SetAvoidRect(new(topLeft.X, topLeft.Y, botRight.X, botRight.Y));
					} catch(Exception ) {
					}
				}
			});
		}
		void	OnPropChanged(object obj, EProp prop) {
			switch(prop) {
			case EProp.SimFrame		:	HighlightCurrentStage();		break;
			case EProp.SimRebuild	:	Rebuild();						break;
			case EProp.Validate		:	UpdateStatusMatrix();		break;
			}
		}

		void OnStageTooltip(object sender, ToolTipEventArgs e){
			Border b	= (Border)sender;
			int index	= (int)b.Tag;			// stage #
			b			.ToolTip = mStages[index].Tooltip;
		}
		void	OnToggleGridVisible() {		// collapse/expand the schedule
			// The icon shows what the next toggle does: down while collapsed, up while expanded.
			mExpand.Child = UI.Icon(mGridVisible ? "expand-down-gray" : "expand-up-gray");
			mGridBand	  .Show(mGridVisible = !mGridVisible);
			// Re-highlights because the badges' bottom border depends on grid visibility, and the
			// avoid rect is refreshed after the size change.
			HighlightCurrentStage();
			BA.After(1, SetAvoidRect);
		}
		/// <summary>
		/// Acts on sender identity only; e may be null, as when called from KeyWatch or OnUnloaded.
		/// </summary>
		void	OnTransport(object sender, MouseButtonEventArgs e){
			if (sender == mStop && mPlaying) {
				Lux.StopContinuousRender(NextFrame);
				mPlaying = false;
			}
			if (sender == mRewind) {
				mRoot.Frame = new(0,0,0);
			}
			// Stepping works only while stopped and wraps at both ends. Example: step counts
			// [3,2], Next at (1,1) goes to (0,0), and Prev at (0,0) goes to (1,1).
			if (sender == mPrevPose || sender == mNextPose) {
				if (!mPlaying) {
					var f		= mRoot.Frame;

					int stage	= f.Stage;
					int sc		= mStages.Length-1;
					int step	= f.Step;
					int stepc	= mStages[stage].ISteps.Length-1;
					if (sender == mPrevPose) {
						if (--step < 0) {
							if (--stage < 0)	stage = sc;
							step = mStages[stage].ISteps.Length-1;
						}
					} else {
						if (++step > stepc) {
							if (++stage > sc)	stage = 0;
							step = 0;
						}
					}
					mRoot.Frame = new(stage, step, 0);
				}
			}
			if (sender == mPlay && !mPlaying) {
				BHub.ClearSelection();
				var f = mRoot.Frame;
				// At the last step of the last stage with Lie above 0.5, Play starts again from
				// the first frame.
				if (f.Stage == mStages.Length - 1) {
					if (f.Step == mStages[f.Stage].ISteps.Length - 1 && f.Lie > 0.5)
						mRoot.Frame	= new(0,0,0);		// start over
				}
				Lux.StartContinuousRender(NextFrame);
				mPlaying = true;
			}
		}
		/// <summary>
		/// Stopping playback here unregisters NextFrame, so the render loop no longer drives this
		/// window.
		/// </summary>
		void	OnUnloaded() {
			mUnloaded = true;
			KeyNotify.StopListening(KeyWatch);
			mRoot.PUnwatch(OnPropChanged);
			SetAvoidRect(Bound2.Empty);
			OnTransport(mStop, null);
		}

		/// <summary>
		/// Kept across Rebuild; toggled only by OnToggleGridVisible.
		/// </summary>
		bool		mGridVisible;
		/// <summary>
		/// Pixel width of one stage column, used for all scroll offsets.
		/// </summary>
		int			mcxBox;
		int[]		mSeverity;

		/// <summary>
		/// Sorted distinct cell names; the index is the row in mCellBox and mCellIcon and in badge
		/// tags.
		/// </summary>
		ESRow[] 	mRows;

		int 		mCols;
		int			mColsVisible;
		
		bool		mPlaying;
		/// <summary>
		/// Latest instance, used by the static Display and SetWindowPos.
		/// </summary>
		static Navigator mIt;
		/// <summary>
		/// Root content of the window, emptied and refilled by each Rebuild.
		/// </summary>
		StackPanel	mPanel				= new();

		ScrollViewer mSVNums, mSVGrid, mSVBSIndicator;
		Border		mLArrow, mRArrow;
		StackPanel	mGridBand;
		FrameworkElement		mButtonTray;

		Border		mExpand, mPlay, mStop, mRewind,  mPrevPose, mNextPose;
	}
}
