/*
 * Shows a borderless overlay window that lets the user step through a numbered sequence of
 * operations and scrub a slider through the timed phases of the selected one, with an optional
 * grid of per-operation status icons. Subclasses supply the phase timings, grid rows and cell
 * states, and receive the selected operation and the phase plus fraction under the slider. In play
 * mode NextFrame advances the slider on each rendered frame and rolls on to the next operation at
 * its end. Init must run before the window loads, since nearly every member dereferences mCells
 * and mTransport. TechNavigatorGrid holds the status icons, and TechNavigatorSlider turns its drag
 * tooltip into a phase name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Reflection;

namespace Flux
{
	public abstract class TechNavigator : Window
	{
		/// <summary>
		/// Cached (phase, duration) pairs for the selected operation. Null means PhaseTimings must
		/// fetch them again, which also resets the slider's Maximum.
		/// </summary>
		protected List<Tuple<Enum,double>> mPhaseTimings;
		/// <summary>
		/// Set on unload so the deferred work queued in OnLoaded skips a window that is already
		/// gone.
		/// </summary>
		bool		miUnloaded;
		/// <summary>
		/// Must be set true before Close is called, otherwise OnClosing cancels the close.
		/// </summary>
		protected	bool mManualClose;
		/// <summary>
		/// Screen rectangle currently registered through UI.AddAvoidRect; Empty means none is
		/// registered.
		/// </summary>
		Bound2		mAvoidRect		= Bound2.Empty;
		/// <summary>
		/// Kept so hover can animate the background opacity between 0.02 and 0.8.
		/// </summary>
		SolidColorBrush mBgrdBrush;
		protected	NavigateNumbers	mCells;
		protected	SimTransport	mTransport;
		/// <summary>
		/// True while NextFrame is registered for continuous render; prevents registering it twice.
		/// </summary>
		bool		mPlaying;
		protected	StackPanel	mPanel							= new StackPanel { MinWidth = 400 };	// Logic down the tree depends on this actually being a stack panel
		private		TechNavigatorGrid mGrid;

		public abstract void OnOpSelected(int n, bool clicked);
		public abstract void OnSimLieChanged(Enum phase, double lie);
		public abstract List<Tuple<Enum,double>> GetPhaseTimings();

		protected TechNavigator()
		{
			WindowStyle						= WindowStyle.None;
			Owner							= BA.MainWin;
			ShowInTaskbar					= false;
			ResizeMode						= ResizeMode.NoResize;
			AllowsTransparency				= true;
			SnapsToDevicePixels				= true;
			// Opacity 0.02 rather than 0 keeps the background from being fully transparent, so
			// with AllowsTransparency the window still receives mouse input over empty areas.
			Background						= mBgrdBrush = new SolidColorBrush(Theme.ScreenBgrd.ToColor()) { Opacity = 0.02 };
			SizeToContent					= SizeToContent.WidthAndHeight;
			Focusable						= true;
			Left							= BA.RCMain.XMin + 300;
			Top								= BA.RCMain.YMin;
			ShowActivated					= false;
			SizeChanged						+= (s,e) => UpdateAvoidRect();
			Loaded							+= OnLoaded;
			Unloaded						+= OnUnloaded;
			PreviewKeyDown					+= OnPreviewKeyDown;
		}

		/// <summary>
		/// Subtracts each phase's duration until the value falls inside one. With timings
		/// (A,2),(B,3), value 4 exceeds 2, leaves 2, and 2 &lt;= 3 gives B. Values past the total
		/// give the last phase.
		/// </summary>
		public virtual string GetSliderTooltip(double value)
		{
			foreach (var phase in PhaseTimings)
			{
				if (value <= phase.Item2)
					return phase.Item1.XL();
				value -= phase.Item2;
			}
			return PhaseTimings.Final().Item1.XL();
		}

		/// <summary>
		/// xMargin is the widest row label plus 8 and is applied on both sides of every child, so
		/// the number strip lines up with the grid columns after the label column. Without GridRows
		/// the margin is 0 and no grid is built.
		/// </summary>
		protected void Init(int cCells, int nSelCell, int[] vsplits)
		{
			var rows = GridRows;
			int xMargin = 0;
			if (rows != null)
				xMargin = (int)rows.MaxOrDefault(a => UI.MakeTextBlock(a.XL()).Measure().Width).Round() + 8;
			mCells  = new NavigateNumbers(cCells, vsplits)	{ Margin = Geo.Thk(xMargin, 0, xMargin, 0), MakeTooltip = GetOpTooltip, SelectedCell = nSelCell };
			mCells.PWatch(OnPropChanged);
			mPanel.Children.Add(mCells);
			if (rows != null)
			{
				mGrid = new TechNavigatorGrid(cCells, rows, xMargin) { MakeTooltip = GetCellTooltip, CellClicked = OnCellClicked };
				mPanel.Children.Add(mGrid);
			}
			mTransport  = new SimTransport(rows != null, new TechNavigatorSlider(this)) { Margin = Geo.Thk(xMargin, 8, xMargin, 0) };
			mTransport.Opacity = 1;
			mTransport.PWatch(OnPropChanged);
			mPanel.Children.Add(mTransport);
			Content = mPanel;
		}

		/// <summary>
		/// Sums the durations of the phases before the given one, then adds lie times its own
		/// duration. With (A,2),(B,3), phase B and lie 0.5 give 2 + 1.5 = 3.5. A phase not in the
		/// list gives the total.
		/// </summary>
		public void SetSliderPos(int nOp, Enum phase, double lie)
		{
			double position = 0;
			var timings		= PhaseTimings;
			foreach (var tt in timings)
			{
				if (Equals(tt.Item1, phase))
				{
					position += lie * tt.Item2;
					break;
				}
				position += tt.Item2;
			}
			mCells.SelectedCell	= nOp;
			mTransport.Slider.Value = position;
		}

		/// <summary>
		/// Null means no grid. Returning rows builds the grid and enables the Z key toggle.
		/// </summary>
		public virtual Enum[] GridRows								=> null;
		public virtual void GetCellState(int op, Enum value, out string icon, out int severity)
		{
			icon     = "correct";
			severity = 0;
		}
		public virtual void OnSimTransportClicked(SimTransport.ETransport transport)
		{
		}
		public virtual object GetCellTooltip(int op, Enum row)
		{
			return null;
		}
		public virtual object GetOpTooltip(int n)
		{
			return null;
		}
		public virtual void OnCellClicked(int op, Enum row)
		{
		}
		/// <summary>
		/// Returning true stops continuous Play before entering this operation. When play is
		/// started from near an operation's end, it sends the selection back to operation 0.
		/// </summary>
		public virtual bool PauseSimulationAtOp(int op)
		{
			return false;
		}

		/// <summary>
		/// Moves the slider by elapsed * SimSpeed. Past the end, Play selects the next operation
		/// and restarts at 0 unless this is the last one or PauseSimulationAtOp forbids it, in
		/// which case it stops. Other modes, such as PlayOne, clamp the slider to its end and stop.
		/// </summary>
		void NextFrame(double elapsed)
		{
			var slider = mTransport.Slider;

			double delta = elapsed * SimTransport.SimSpeed;
			double val = slider.Value + delta;
			if (val <= slider.Maximum)
				slider.Value = val;
			else if (mTransport.Transport == SimTransport.ETransport.Play)
			{
				var prev = mCells.SelectedCell;
				var cells = mCells.Cells;
				if (prev < cells - 1 && !PauseSimulationAtOp(prev + 1))
				{
					mCells.SelectedCell = prev + 1;
					OnOpSelected(prev+1, false);
					slider.Value = 0;
				}
				else
					mTransport.Transport = SimTransport.ETransport.Stop;
			}
			else
			{
				slider.Value = slider.Maximum;
				mTransport.Transport = SimTransport.ETransport.Stop;
			}
		}

		/// <summary>
		/// Returns true when the key is consumed. Shift+Space is passed through, and Ctrl+Space
		/// starts PlayOne instead of Play.
		/// </summary>
		bool KeyWatch(Key key)
		{
			switch (key)
			{
			case Key.Space:
				if (UI.ShiftPressed)
					return false;
				if (mTransport.Transport == SimTransport.ETransport.Play || mTransport.Transport == SimTransport.ETransport.PlayOne)
					mTransport.Transport = SimTransport.ETransport.Stop;
				else
					mTransport.Transport = UI.CtrlPressed ? SimTransport.ETransport.PlayOne : SimTransport.ETransport.Play;
				break;

			case Key.PageUp:
			case Key.PageDown:
				{
					var cells = mCells.Cells;
					var sel = mCells.SelectedCell;
					if (cells > 1)
					{
						// PageUp near the end of an operation first rewinds that operation instead
						// of moving to the previous one.
						if (mTransport.Slider.Value > mTransport.Slider.Maximum * 0.99 && key == Key.PageUp)
						{
							mTransport.Slider.Value = 0;
							break;
						}
						// Wraps around. With 5 cells, PageUp on 0 gives (0 - 1 + 5) % 5 = 4.
						sel = (sel + (key == Key.PageUp ? -1 : 1) + cells) % cells;
						mCells.SelectedCell = sel;
						mTransport.Slider.Value = 0;
						OnOpSelected(sel, false);
					}
					break;
				}

			case Key.Z:
				if (mGrid != null)
					mTransport.Expanded = !mTransport.Expanded;
                break;

			default:
				return false;
			}
			return true;
		}

		void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (KeyNotify.Inject(e.Key))
				e.Handled = true;
		}

		/// <summary>
		/// Hovering fades the transport fully in. Leaving fades it out completely, although Init
		/// leaves it visible until the first leave.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			UI.AnimateProps(mTransport, 0.2, null, OpacityProperty, 1.0);
			UI.AnimateProps(mBgrdBrush, 0.2, null, OpacityProperty, 0.8);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			UI.AnimateProps(mTransport, 0.2, null, OpacityProperty, 0.0);
			UI.AnimateProps(mBgrdBrush, 0.2, null, OpacityProperty, 0.02);
        }

		/// <summary>
		/// Loads the timings lazily and sets the slider's Maximum to their sum, so this needs
		/// mTransport from Init.
		/// </summary>
		protected List<Tuple<Enum, double>> PhaseTimings
		{
			get
			{
				if (mPhaseTimings == null)
				{
					mPhaseTimings				= GetPhaseTimings();
					mTransport.Slider.Maximum	= mPhaseTimings.Sum(a => a.Item2);
				}
				return mPhaseTimings;
			}
		}

		/// <summary>
		/// Grid and avoid-rect updates wait one BA.After tick, and are skipped if the window has
		/// unloaded in the meantime.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			BA.After(1, () => // Give window a chance to fully load before making things visible
				{
					if (!miUnloaded)
					{
						if (mGrid != null)
							UpdateGrid();
						UpdateAvoidRect();
					}
				});
			KeyNotify.Listen(KeyNotify.EClient.KeyTech, KeyWatch);
		}

		void OnPropChanged(object sender, EProp prop)
		{
			switch (prop)
			{
			// Clearing the cache makes the next read fetch the new operation's timings and
			// Maximum. The slider resets only if the selection really changed.
			case EProp.TechNavSelectedOp:
				mPhaseTimings = null;
				OnOpSelected(mCells.SelectedCell, true);
				if (mCells.SelectedCell != mCells.PrevSelectedCell)
					mTransport.Slider.Value = 0;
                break;

			// Maps the slider position to a phase and a 0..1 fraction. With (A,2),(B,3), position
			// 3 gives B with 1/3. Positions past the total report the last phase at 1.
			case EProp.TechNavSliderValue:
				{
					var pos		 = mTransport.Slider.Value;
					var timings	 = PhaseTimings;
					foreach (var tt in timings)
					{
						if (pos <= tt.Item2)
						{
							OnSimLieChanged(tt.Item1, pos / tt.Item2);
							return;
						}
						pos -= tt.Item2;
					}
					OnSimLieChanged(mPhaseTimings.Final().Item1, 1);
					break;
				}

			case EProp.TechNavSimTransport:
				switch (mTransport.Transport)
				{
				case SimTransport.ETransport.Play:
				case SimTransport.ETransport.PlayOne:
					if (!mPlaying)
					{
						// Starting play in the last 20% of an operation first moves to the next
						// one. It wraps to 0 after the last operation, or goes to 0 when
						// PauseSimulationAtOp refuses the next one.
						if (mTransport.Slider.Value > mTransport.Slider.Maximum * 0.8)
						{
							int next = (mCells.SelectedCell + 1) % mCells.Cells;
							if (PauseSimulationAtOp(next))
								next = 0;
							mCells.SelectedCell = next;
							mTransport.Slider.Value = 0;
							OnOpSelected(next, false);
						}
						OnSimTransportClicked(mTransport.Transport);
						Lux.StartContinuousRender(NextFrame);
						mPlaying = true;
					}
					break;

				case SimTransport.ETransport.Stop:
					if (mPlaying)
					{
						Lux.StopContinuousRender(NextFrame);
						mPlaying = false;
					}
					break;

				// Returns to the start of operation 0 without changing mPlaying.
				case SimTransport.ETransport.Rewind:
					mCells.SelectedCell = 0;
					mTransport.Slider.Value = 0;
					OnOpSelected(0, false);
					break;
				}
				break;

			// Only raised when a grid exists, since mGrid is used directly. The number strip shows
			// a bottom border only while the grid is hidden.
			case EProp.TechNavExpanderState:
				if (mGrid.Visibility == Visibility.Collapsed)
				{
					mGrid.Show();
					mCells.BottomBorder = false;
				}
				else
				{
					mGrid.Hide();
					mCells.BottomBorder = true;
				}
				break;
			default:
				Log.OutL($"Unhandled prop {prop} in {GetType().Name}");
				break;
			}
		}
		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			miUnloaded = true;
			KeyNotify.StopListening(KeyWatch);
			Lux.StopContinuousRender(NextFrame);
			// mCells is null if Init never ran; mTransport is created in the same call.
			if (mCells != null)
			{
				mCells.PUnwatch(OnPropChanged);
				mTransport.PUnwatch(OnPropChanged);
			}
			SetAvoidRect(Bound2.Empty);
		}

		/// <summary>
		/// Fills each operation's icons row by row from GetCellState and gives that operation the
		/// highest severity among its rows. The severity is reset before the next operation.
		/// </summary>
		protected void UpdateGrid()
		{
			int cells = mCells.Cells;
			int severity = 0;
			for (int i = 0; i < cells; i++)
			{
				for (int j = 0; j < GridRows.Length; j++)
				{
					GetCellState(i, GridRows[j], out string icon, out int sev);
					mGrid.SetIcon(i, j, icon, sev);
					severity = Math.Max(severity, sev);
				}
				mCells.SetSeverity(i, severity);
				severity = 0;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (!mManualClose)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Removes the old rectangle before registering the new one; passing Empty just clears it.
		/// </summary>
		private void SetAvoidRect(Bound2 value)
		{
			if (!mAvoidRect.IsEmpty)
				UI.RemoveAvoidRect(mAvoidRect);
			if (!(mAvoidRect = value).IsEmpty)
				UI.AddAvoidRect(mAvoidRect);
		}
		/// <summary>
		/// Converts the window's corners to screen coordinates.
		/// </summary>
		void UpdateAvoidRect()
		{
			try
			{
				var a = PointToScreen(new Point(0, 0));
				var b = PointToScreen(new Point(ActualWidth, ActualHeight));
				SetAvoidRect(new Bound2(a.X, a.Y, b.X, b.Y));
			}
			catch (Exception)
			{	// Calling this before layout finished and the screen is calculated results in an "Invalid visual found in tree" exception.
			}
		}
		public SimTransport Transport => mTransport;
	}

	/// <summary>
	/// Column 0 holds the row labels, columns 1..cols hold the cells, and the last column pads by
	/// xMargin to match Init's margins.
	/// </summary>
	internal class TechNavigatorGrid : Grid
	{
		public		Func<int, Enum, object> MakeTooltip;
		public		Action<int, Enum> CellClicked;
		Border[,]	mBox;
		string[,]	mBoxIcon;
		static Brush	sCellBorder;
		Enum[] mRows;

		public TechNavigatorGrid(int cols, Enum[] rows, int xMargin)
		{
			mRows = rows;
			// The border brush is static and created once for all grids.
			sCellBorder ??= UI.MakeBrush(0xFF888890);
			Margin = Geo.Thk(0);
			// Use these sizes to fit 99 operations.
			var size = UI.MakeTextBlock("99").Measure();
			double cellWidth  = Math.Max(size.Width.Round() + 6, 40);
			double cellHeight = size.Height.Round() + 2;
			// There are cols + 2 columns; for example, 3 operations give 5.
			for (int i = 0; i <= cols + 1; i++)
				this.AddColumn(i == 0 || i == cols + 1 ? xMargin : cellWidth, GridUnitType.Pixel);
			mBox = new Border[cols, rows.Length];
			mBoxIcon = new string[cols, rows.Length];
			for (int j = 0; j < rows.Length; j++)
			{
				RowDefinitions.Add(new RowDefinition { Height = new GridLength(cellHeight) });
				var lbl = UI.MakeTextBlock(rows[j].XL())
							.Set(TextAlignment.Right)
							.SetMargin(0, 0, 4, 0)
							.Set(VerticalAlignment.Center);
				var header = new Border { Child = lbl };
				this.Add(header, j, 0);
				// Only the first row gets a top edge and only the first column a left edge, so
				// neighbouring cells share single lines.
				int top = j == 0 ? 1 : 0;
				for (int i = 0; i < cols; i++)
				{
					int left = i == 0 ? 1 : 0;
					// Tag packs the column into the high 16 bits and the row into the low ones
					// (column 2, row 3 gives 0x20003). The "?" tooltip is a placeholder so
					// ToolTipOpening fires and the real tooltip is built on demand.
					var box = new Border
					{
						BorderBrush = sCellBorder,
						BorderThickness = Geo.Thk(left, top, 1, 1),
						Tag = i << 16 | j,
						ToolTip = "?",
					};
					box.ToolTipOpening += OnCellTooltip;
					box.MouseDown += OnCellClicked;
					mBox[i, j] = box;
					this.Add(box, j, i + 1);
				}
				// Stays collapsed until the expander shows it.
				Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Out-of-range rows are ignored, and an unchanged icon returns early. Severity 1 gives the
		/// warning background, 2 the error background, and anything else transparent.
		/// </summary>
		internal void SetIcon(int x, int y, string icon, int severity)
		{
			if (y >= mBoxIcon.GetLength(1))
				return;
			if (icon == mBoxIcon[x, y])
				return;
			mBoxIcon[x, y] = icon;
			var box = mBox[x, y];
			box.Child = UI.Icon(icon);
			box.Background = severity switch
			{
				1 => FBrush.WarnCell,
				2 => FBrush.ErrorCell,
				_ => Brushes.Transparent
			};
		}
		void OnCellClicked(object sender, MouseButtonEventArgs e)
		{
			var box = (Border)sender;
			int v = (int)box.Tag;
			CellClicked?.Invoke(v >> 16, mRows[v & 0xFFFF]);
		}
		/// <summary>
		/// With no MakeTooltip the cell's tooltip is removed.
		/// </summary>
		void OnCellTooltip(object sender, ToolTipEventArgs e)
		{
			var box = (Border)sender;
			int v = (int)box.Tag;
			if (MakeTooltip == null)
			{
				box.ToolTip = null;
			}
			else
			{
				box.ToolTip = MakeTooltip(v >> 16, mRows[v & 0xFFFF]);
			}
		}
	}

	public class TechNavigatorSlider : Slider
	{
		private TechNavigator mOwner;
		private ToolTip mAutoTooltip;
		public TechNavigatorSlider(TechNavigator owner)
		{
			mOwner = owner;
			// The template is looked up in the application resources under a fixed key.
			Template = UI.App.Resources["BendNavSliderTemplate"] as ControlTemplate;
			AutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
			AutoToolTipPrecision = 10;	// With precision = 0, 0/0 = "Inf" but 1/1 == 1.
		}
		protected override void OnThumbDragStarted(DragStartedEventArgs e)
		{
			base.OnThumbDragStarted(e);
			UpdateTooltip();
		}
		protected override void OnThumbDragDelta(DragDeltaEventArgs e)
		{
			base.OnThumbDragDelta(e);
			UpdateTooltip();
		}
		/// <summary>
		/// Reads Slider's private _autoToolTip field by reflection and caches it. The numeric text
		/// the slider wrote is converted back to a double and replaced with the phase name. If the
		/// field isn't found, the numeric tooltip stays.
		/// </summary>
		private void UpdateTooltip()
		{
			if (mAutoTooltip == null && mAutoTooltip == null)
			{
				var prop = typeof(Slider).GetField("_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic);
				if (prop != null)
					mAutoTooltip = prop.GetValue(this) as ToolTip;
			}
			if (mAutoTooltip != null)
			{
				var value = mAutoTooltip.Content.Convert<double>();
				mAutoTooltip.Content = mOwner.GetSliderTooltip(value);
			}
		}

	}
}
