/*
 * Renders a subclass-described table as a WPF grid: a header row, a narrow marker column, optional
 * group header rows, and one clickable Border per data cell, all inside a vertically scrolling
 * viewer. The subclass supplies the column layout and reads and writes cells through Get and Set,
 * and the table draws and edits them by column type. Selection is a primary row (mRow) plus a set
 * of selected rows; edits from checkboxes, text boxes, enum menus and choosers are applied to
 * every selected row. Render must run before selection or editing, because those paths index the
 * mCell array that it builds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Shapes;

namespace Flux
{
/// <summary>
/// ColWidth must have as many entries as ColName, because RefreshSelection splits the cell array by
/// ColWidth.Length while mCell is sized by ColName.Length.
/// </summary>
public abstract class FTable : UserControl
{
	protected FTable()
	{
		// The control itself can take focus, so tabbing in from a previous control reaches
		// OnGotFocus, which opens an edit box.
		IsTabStop = Focusable = true;
	}

	protected enum EType { Radio, Text, Checkbox, Custom, Static, Enumeration, Icon }
	protected abstract string[] ColName { get; }
	protected abstract EType[] ColType { get; }
	protected abstract double[] ColWidth { get; }
	protected virtual object[] ColTooltip => null;
	protected virtual TextAlignment[] ColAlign => null;
	protected virtual double ExtraPadding => 0;
	protected abstract object Get(int row, int col);
	protected abstract int Rows { get; }
	/// <summary>
	/// Returns whether the value changed; SetImp raises Modified only when this is true.
	/// </summary>
	protected abstract bool Set(int row, int col, object value);

	protected enum ESelectionTrigger { Unknown, Click, Arrows, Tab }
	/// <summary>
	/// Read by the Row setter to choose between toggle, range and plain selection. The mouse, key
	/// and text box handlers pass Click, Arrows or Tab through PropMemo around their changes.
	/// </summary>
	protected ESelectionTrigger SelectionTrigger;

	int mRow = -1, mCol;                                        // The active or edited row/col
	readonly HashSet<int> mSelection = new HashSet<int>();
	Image mRowMarker;
	TextBox mBox;
	/// <summary>
	/// Set by TextChanged, so closing an edit box writes back only when the text was actually
	/// edited.
	/// </summary>
	bool mTextChanged;
	public int Row
	{
		get => mRow;
		set
		{
			// Commits any open edit first, because KillTextBox writes to every row in mSelection
			// and must see the selection as it was before this change.
			KillTextBox();
			if (MultiSelect && SelectionTrigger != ESelectionTrigger.Unknown && mSelection.Count > 0 && value >= 0)
			{
				if (BA.CtrlPressed && SelectionTrigger == ESelectionTrigger.Click)
				{
					// Ctrl-click toggles a row. Removing the row picks a new primary row from the
					// rest of the set, in its enumeration order, or -1 when the set is empty.
					if (mSelection.Remove(value))
					{
						if (mSelection.Count > 0)
						{
							int row = mSelection.Last();
							mRow = row;
						}
						else
						{
							mRow = -1;
						}
						RefreshSelection();
						// Returning here keeps the deselected row from becoming the primary row at
						// the end.
						return;
					}
					else
					{
						mSelection.Add(value);
					}
				}
				else if (UI.ShiftPressed && SelectionTrigger != ESelectionTrigger.Tab)
				{
					int start = mRow, end = value;
					// Shift with arrows grows or shrinks a contiguous block instead of restarting
					// from mRow. With {3,4,5}, mRow 5 and Down to 6, the block becomes 3..6; with
					// mRow 3 and Down to 4, start moves to 4, giving {4,5}.
					if (SelectionTrigger == ESelectionTrigger.Arrows)
					{
						int min = mSelection.Min(), max = mSelection.Max();
						int dir = value - mRow;

						// The set is contiguous when its span equals its count; for {3,4,5}, 5-3
						// equals 3-1. A set with gaps falls back to the range from mRow to value.
						if (max - min == mSelection.Count - 1)
						{
							start = min;
							end = max;

							if (dir > 0)
							{
								if (value > max)
									end = value;
								else
									start = value;
							}
							else if (dir < 0)
							{
								if (value < min)
									start = value;
								else
									end = value;
							}
						}
					}

					mSelection.Clear();
					// Shift-click upward, for example from row 7 to row 2, swaps to 2..7 so the
					// loop can count up.
					if (start > end)
						BA.Swap(ref start, ref end);
					for (; start <= end; ++start)
						mSelection.Add(start);
				}
				else
				{
					mSelection.Clear();
					mSelection.Add(value);
				}
			}
			else
			{
				mSelection.Clear();
				// A negative value clears the selection, with no primary row.
				if (value >= 0) mSelection.Add(value);
			}
			mRow = value;
			RefreshSelection();
		}
	}
	public int Col
	{
		get => mCol;
		private set
		{
			// Commits any open edit before the edited column changes.
			KillTextBox();
			mCol = value;
		}
	}
	public IEnumerable<int> SelectedRows => mSelection;

	public event Action Modified;
	public event Action SelectionChanged;

	public void BringSelectionIntoView()
	{
		// Skips the call when there is no primary row or it is beyond the rendered rows.
		if (mRow.Between(0, mCell.GetLength(0) - 1))
			mCell[mRow, 0].BringIntoView();
	}
	public bool IsSelected(int row) => mSelection.Contains(row);

	public void MakePrimarySelection(int row)
	{
		// Only promotes a row that is already selected. It sets mRow directly, so the selection
		// set and any open edit box stay as they are.
		if (mSelection.Contains(row))
		{
			if (Row != row)
			{
				mRow = row;
				RefreshSelection();
			}
		}
	}

	protected void RaiseModifiedEvent() => Modified?.Invoke();

	protected virtual Brush GetBackground(int row, int col)
	{
		// The primary row wins over the plain selected colour.
		return row == mRow ? FBrush.RowFocused
			 : mSelection.Contains(row) ? FBrush.RowSelected
			 : mCellBackground;
	}
	protected virtual bool GetEnableState(int row, int col) => true;
	protected virtual Color32 GetForeground(int row, int col) => Color32.Nil;
	protected virtual string GetGroupName(int row) => null;
	protected virtual object GetTooltip(int row, int col) => null;
	protected virtual bool OnStaticTextClick(int row, int col) => false;

	protected virtual bool MultiSelect => false;

	Border[,] mCell;

	void Render2()
	{
		var grid = new Grid();
		var colName = ColName;
		object[] colTooltip = ColTooltip;

		// Row indicator
		var marker = UI.GetUIIcon("row-marker", 12, UI.EIconStyle.Normal).ToImage();
		marker.VerticalAlignment = VerticalAlignment.Center;
		marker.HorizontalAlignment = HorizontalAlignment.Center;
		Panel.SetZIndex(marker, 10);
		// Row 0 is the header, so data row r starts at grid row r+1. RefreshSelection later moves
		// the marker by the cell's real grid row, which allows for group headers.
		grid.Add(mRowMarker = marker, mRow.Clamp(-1, Rows-1) + 1, 0);

		// The first row and column have fixed heights/widths. Everything else
		// flows around them.
		grid.AddRow(double.NaN, GridUnitType.Pixel);
		// Column 0 is the 14-pixel marker column; the data columns follow as columns 1..n.
		grid.AddColumn(14, GridUnitType.Pixel);

		if (mCellBackground == null)
		{
			// Alpha 2 is almost invisible but, unlike a null background, keeps the whole cell
			// hit-testable in WPF, so clicks on empty cell space reach OnClick.
			mCellBackground = new SolidColorBrush(Color.FromArgb(2, 192, 192, 192));
			mCellBackground.Freeze();
		}

		double extraPadding = ExtraPadding;
		Border b;

		// Column headers/tooltips
		for (int c = 0; c < colName.Length; ++c)
		{
			// ColWidth values act as star weights sharing the width left over after the marker
			// column.
			grid.AddColumn(ColWidth[c], GridUnitType.Star);

			// Every column except the first gets a left divider.
			Thickness thk1 = Geo.Thk(c == 0 ? 0 : 1, 0, 0, 1);
			b = new Border {
				BorderBrush = FBrush.GridLines,
				BorderThickness = thk1,
				Child = new TextBlock {
					TextAlignment = TextAlignment.Center,
					Margin = Geo.Thk(4 + extraPadding, 0, extraPadding, 0),
					Padding = Geo.Thk(0),
					Text = ColName[c],
					VerticalAlignment = VerticalAlignment.Center,
				},
			};

			if (colTooltip != null)
			{
				b.ToolTip = colTooltip[c];
				// The duration is in milliseconds, so the tooltip stays open for 10 seconds.
				ToolTipService.SetShowDuration(b, 10000);
			}

			grid.Add(b, 0, c + 1);
		}

		// Row contents. Note that GetGroupName returns null for ungrouped rows
		mCell = new Border[Rows, colName.Length];

		b = new Border {
			BorderBrush = FBrush.GridLines,
			BorderThickness = Geo.Thk(0, 0, 1, 1),
			Background = mCellBackground
		};

		grid.Add(b, 0, 0);

		string group = null;

		// r counts data rows and gr counts grid rows minus one, including group headers. If row 0
		// starts group "A", the header goes to grid row 1 and the cells to grid row 2.
		for (int r = 0, gr = 0; r < Rows; ++r, ++gr)
		{
			// The comparison ignores case, and leading rows whose name is null get no header,
			// because null equals null.
			if (group?.ToLower() != GetGroupName(r)?.ToLower())
			{
				group = GetGroupName(r);
				grid.AddRow(double.NaN, GridUnitType.Pixel);

				Border gb = new Border
				{
					Background = Brushes.LightGray,
					Child = new TextBlock
					{
						Text = group,
						Margin = Geo.Thk(4, 1, 1, 1),
					}
				};
				
				// The group header spans the marker column and every data column.
				Grid.SetColumnSpan(gb, colName.Length + 1);
				grid.Add(gb, ++gr, 0);
			}

			grid.AddRow(double.NaN, GridUnitType.Pixel);

			b = new Border
			{
				BorderBrush = FBrush.GridLines,
				BorderThickness = Geo.Thk(0, 0, 1, r == Rows - 1 ? 0 : 1),
				Background = mCellBackground
			};

			grid.Add(b, gr + 1, 0);

			for (int c = 0; c < colName.Length; ++c)
			{
				Thickness thk2 = Geo.Thk(c == 0 ? 0 : 1, 0, 0, r == Rows - 1 ? 0 : 1);

				// The Tag holds the data row and column, not the grid position, so OnClick and the
				// edit box work without knowing about group rows. The last row gets no bottom
				// border.
				Border cb = new Border
				{
					BorderBrush = FBrush.GridLines,
					BorderThickness = thk2,
					Background = GetBackground(r, c),
					Tag = Tuple.Create(r, c)
				};

				b = cb;

				b.AddClickHandler(OnClick);
				mCell[r, c] = b;
				Update(r, c);
				grid.Add(b, gr + 1, c + 1);
			}
		}

		ScrollViewer sv = new ScrollViewer
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			Content = grid
		};

		// Keys reach OnKeyDown only while no edit box is open; the edit box handles Up and Down
		// itself by moving the edit.
		sv.PreviewKeyDown += (_, e) => {
			if (mBox == null)
				OnKeyDown(e);
		};

		Content = sv;
	}

	protected void Render(int rowToSelect = -1)
	{
		Render2();
		// The Row setter rebuilds the selection and calls RefreshSelection, which places the
		// marker and paints the backgrounds.
		Row = rowToSelect;
	}

	/// <summary>
	/// Closes the edit box and returns whether one was open. Changed text is written to the edited
	/// column of every selected row, not only the row being edited.
	/// </summary>
	bool KillTextBox()
	{
		if (mBox != null)
		{
			mBox.KeyDown -= OnTextBoxKeyDown;
			mBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
			mBox.TextChanged -= OnTextBoxTextChanged;

			var cell = (Tuple<int, int>)mBox.Tag;

			foreach (int row in mSelection)
			{
				if (mTextChanged)
				{
					SetImp(row, cell.Item2, mBox.Text);
				}

				// Update also runs for unchanged text, because it replaces the TextBox child with
				// the normal display content.
				Update(row, cell.Item2);				
			}

			mBox = null;
			return true;
		}
		return false;
	}

	static UIElement MakeCustomContent(object data)
	{
		// Values are matched by type name; any other type yields null, leaving the cell empty.
		switch (data.GetType().Name)
		{
		case nameof(Color32):
			return new Border {
				Margin = Geo.Thk(4, 2, 4, 2),
				CornerRadius = new CornerRadius(2),
				Background = ((Color32) data).ToBrush(),
			};

		case nameof(ELType):
			var line = new Line {
				StrokeThickness = 2,
				Stroke = Brushes.Black,
				X1 = 0,
				Y1 = 0,
				X2 = 100,
				Y2 = 0,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = Geo.Thk(4),
			};

			var aa = Geo.GetDashArray((ELType) data);

			// A dash array of one entry or none leaves the line solid.
			if (aa.Length > 1)
			{
				DoubleCollection dc = new DoubleCollection(aa);
				dc.Freeze();
				line.StrokeDashArray = dc;
			}

			return line;

		default:
			return null;
		}
	}

	void OnClick(object sender, RoutedEventArgs e)
	{
		var cell = (Tuple<int, int>) ((Border) sender).Tag;
		int row = cell.Item1, col = cell.Item2;
		// The value is read before the selection changes; only the Custom choosers use it.
		object data = Get(row, col);

		// Marks the following selection change as a click, so Ctrl and Shift act as toggle and
		// range.
		using(new PropMemo(this, nameof(SelectionTrigger), ESelectionTrigger.Click))
		{
			if (Row != row)
				Row = row;

			// A Ctrl-click that deselected the row stops here, so it never edits the cell.
			if (mSelection.Contains(row) && col < ColType.Length)
			{
				switch (ColType[col])
				{
				case EType.Radio:
					SetImp(row, col, true);

					// Only the clicked row is set, but Set may change other rows' values, so the
					// whole column is redrawn.
					for (int r = 0; r < Rows; ++r)
						Update(r, col);
					break;

				case EType.Checkbox:
					// The new state is the inverse of the clicked row and goes to every selected
					// row. If the clicked row is off, all selected rows turn on, whatever their
					// own state.
					bool onoff = !(bool) Get(row, col);

					foreach (int r in mSelection)
					{
						SetImp(r, col, onoff);
						Update(r, col);
					}
					break;

				case EType.Text:
					StartEditing(row, col);
					break;

				case EType.Enumeration:
					SelectEnum(row, col);
					break;

				case EType.Custom:
					switch (data.GetType().Name)
					{
					case nameof(Color32):
						data = UI.ChooseColor(BA.MainWin, (Color32) data);

						foreach (int r in mSelection)
						{
							SetImp(r, col, data);
							Update(r, col);
						}
						break;

					case nameof(ELType):
						data = UI.ChooseLinetype(BA.MainWin, (ELType) data);

						foreach (int r in mSelection)
						{
							SetImp(r, col, data);
							Update(r, col);
						}
						break;
					}
					break;

				case EType.Static:
				case EType.Icon:
					// The return value of OnStaticTextClick is ignored here.
					OnStaticTextClick(row, col);
					break;
				}
			}
		}
	}

	SolidColorBrush mCellBackground;

	protected override void OnGotFocus(RoutedEventArgs e)
	{
		// This override exists so that tables get an edit box when the control gets the
		// focus via tab from the previous control. 

		if (mBox != null || Rows == 0) return;
		// Falls back to row 0 when there is no valid primary row.
		int row = mRow.Between(0, Rows - 1) ? mRow : 0;

		// Only the first Text column is tried; if that cell is disabled, no box opens.
		for (int i = 0; i < ColType.Length; ++i)
		{
			if (ColType[i] == EType.Text)
			{
				StartEditing(row, i);
				return;
			}
		}
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		using(new PropMemo(this, nameof(SelectionTrigger), ESelectionTrigger.Arrows))
		{
			switch (e.Key)
			{
			// Arrows as the trigger makes Shift+Up and Shift+Down grow or shrink the selection
			// through the Row setter.
			case Key.Up when mRow > 0:
				Row = mRow - 1;
				BringSelectionIntoView();
				e.Handled = true;
				break;

			case Key.Down when mRow < Rows - 1:
				Row = mRow + 1;
				BringSelectionIntoView();
				e.Handled = true;
				break;

			case Key.A when MultiSelect && BA.CtrlPressed:
				mSelection.Clear();
				mSelection.AddRange(Rows.Generate());
				// Sets mRow directly so the selection just built is not replaced by the Row
				// setter.
				mRow = Rows - 1;
				RefreshSelection();
				e.Handled = true;
				break;
			}
		}
	}

	void RefreshSelection()
	{
		if (mRowMarker != null)
		{
			if (mRow >= 0)
			{
				mRowMarker.Visibility = Visibility.Visible;
				// Uses the grid row of the primary row's first cell, which already counts any
				// group header rows above it.
				Grid.SetRow(mRowMarker, Grid.GetRow(mCell[mRow, 0]));
			}
			else
			{
				mRowMarker.Visibility = Visibility.Hidden;
			}
		}

		if (mCell != null)
		{
			int nCol = ColWidth.Length;
			for (int k = 0, n = mCell.Length; k < n; ++k)
			{
				// mCell is read in row-major order; with 3 columns, k = 7 gives row 2, column 1.
				int row = k / nCol;
				int col = k % nCol;
				mCell[row, col].Background = GetBackground(row, col);
			}
		}

		// Raised on every refresh, even when the selection did not change.
		SelectionChanged?.Invoke();
	}

	void SetImp(int row, int col, object value)
	{
		if (Set(row, col, value))
			RaiseModifiedEvent();
	}

	bool StartEditing(int row, int col)
	{
		bool good = GetEnableState(row, col);
		// Returns false for non-Text or disabled cells, which lets the Tab and Enter search skip
		// over them.
		if (ColType[col] != EType.Text || !good) return false;
		// Changing Row commits any open box before this one replaces it.
		if (Row != row) Row = row;

		// On the same row, this Col assignment is what commits the previous box, because the Col
		// setter calls KillTextBox.
		var cell = mCell[row, Col = col];

		object text = Get(row, col);

		mBox = new TextBox
			{
				Text = text.ToString(),
				Background = Brushes.Transparent,
				Margin = Geo.Thk(2, 0, 2, 0),
				BorderThickness = Geo.Thk(0),
				Tag = Tuple.Create(row, col),
				AcceptsReturn = false,
				AcceptsTab = false,
			};

		// Reset after the initializer has set Text, and before TextChanged is hooked, so only the
		// user's edits count.
		mTextChanged = false;
		mBox.KeyDown += OnTextBoxKeyDown;
		mBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
		mBox.TextChanged += OnTextBoxTextChanged;
		mBox.SelectAll();
		cell.Child = mBox;
		mBox.Focus();
		return true;
	}

	void SelectEnum(int row, int col)
	{
		if (ColType[col] != EType.Enumeration) return;
		if (Row != row) Row = row;

		var cell = mCell[row, Col = col];
		object data = Get(row, col);

		var cm = new ContextMenu { PlacementTarget = cell, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom };

		var enumType = data.GetType();
		var higherMC = new List<MenuItem>();

		foreach (var enumValue in enumType.GetEnumValues())
		{
			var member = enumType.GetMember(enumValue.ToString());
			if (member[0].HasAttribute<SkipAttribute>())
				continue;

			// enumValue is typed object, so the tag is a Tuple<int, object>, which is exactly the
			// type OnEnumMenuClick pattern-matches.
			var mi = new MenuItem
			{
				Header = enumValue.XL(),
				Tag = Tuple.Create(col, enumValue)
			};

			if (data.Equals(enumValue))
				mi.Icon = new TextBlock { Text = "✓", HorizontalAlignment = HorizontalAlignment.Right };

			mi.Click += OnEnumMenuClick;

			// Values marked Eccentric go after a separator at the end of the menu; values marked
			// Skip were left out above.
			if (member[0].HasAttribute<EccentricAttribute>())
				higherMC.Add(mi);
			else
				cm.Items.Add(mi);

			mi.ToolTip = (enumValue as Enum).TT();
		}

		if (higherMC.Count > 0)
		{
			cm.Items.Add(new Separator());

			foreach (var mc in higherMC)
				cm.Items.Add(mc);
		}

		cm.IsOpen = true;
	}

	void OnEnumMenuClick(object sender, RoutedEventArgs e)
	{
		// The tag is a tuple (columnIndex, enumValue)
		if (sender is MenuItem mi && mi.Tag is Tuple<int, object> tag)
		{
			// The chosen value goes to every selected row, in the column stored in the tag.
			foreach (int row in mSelection)
			{
				SetImp(row, tag.Item1, tag.Item2);
				Update(row, tag.Item1);
			}

			e.Handled = true;
		}
	}

	protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
	{
		base.OnIsKeyboardFocusWithinChanged(e);

		// Commits the edit once keyboard focus leaves the table entirely.
		if (!(bool) e.NewValue)
			KillTextBox();
	}

	void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
	{
		using(new PropMemo(this, nameof(SelectionTrigger), ESelectionTrigger.Arrows))
		{
			switch (e.Key)
			{
			case Key.Up when mRow > 0:
				// Moves the edit to the same column of the adjacent row; if that cell is not
				// editable, the key is still consumed and nothing moves.
				StartEditing(mRow - 1, mCol);
				e.Handled = true;
				break;

			case Key.Down when mRow < Rows - 1:
				StartEditing(mRow + 1, mCol);
				e.Handled = true;
				break;
			}
		}
	}

	void OnTextBoxKeyDown(object sender, KeyEventArgs e)
	{
		switch (e.Key)
		{
		case Key.Tab:
		case Key.Enter:
			// Tab as the trigger makes the Row setter replace the selection with the single target
			// row, even with Shift held.
			using(new PropMemo(this, nameof(SelectionTrigger), ESelectionTrigger.Tab))
			{
				if (UI.ShiftPressed)
				{
					// Shift searches backwards: earlier columns of this row, then the previous row
					// from its last column. Without Shift the search runs forward. The search
					// never goes further than one row; if nothing is found, the box stays open.
					for (int c = mCol - 1; c >= 0; --c)
						if (StartEditing(mRow, c)) return;

					if (mRow > 0)
						for (int c = ColType.Length - 1; c >= 0; --c)
							if (StartEditing(mRow - 1, c)) return;
				}
				else
				{
					for (int c = mCol + 1; c < ColType.Length; ++c)
						if (StartEditing(mRow, c)) return;

					if (mRow < Rows - 1)
						for (int c = 0; c < ColType.Length; ++c)
							if (StartEditing(mRow + 1, c)) return;
				}
			}
			return;

		case Key.Escape:
			// Focus goes back to the control itself, and closing the box still writes back any
			// changed text.
			Focus();
			e.Handled = KillTextBox();
			return;
		}
	}

	void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
	{
		mTextChanged = true;
	}

	void Update(int row, int col)
	{
		// Columns beyond ColType have no content to draw.
		if (col >= ColType.Length) return;

		var data = Get(row, col);
		UIElement content = null;

		switch (ColType[col])
		{
		case EType.Radio:
			if ((bool) data)
			{
				content = new Ellipse {
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					Fill = Brushes.Black,
					Width = 8,
					Height = 8
				};
			}
			break;

		case EType.Checkbox:
			content = new CheckBox {
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				IsChecked = (bool) data,
				IsHitTestVisible = false,
				IsTabStop = false,
				Focusable = false
			};
			break;

		case EType.Text:
		case EType.Static:
		case EType.Enumeration:
			var tb = new TextBlock {
				VerticalAlignment = VerticalAlignment.Center,
				Text = ColType[col] == EType.Enumeration ? data.XL() : data.ToString(),
				Margin = Geo.Thk(4, 0, 4, 0),
			};

			var align = ColAlign;

			if (align != null && align.Length > col)
				tb.TextAlignment = align[col];

			// A Nil colour keeps the default foreground.
			if (GetForeground(row, col) is { IsNil: false } fg)
				tb.Foreground = fg.ToBrush();

			content = tb;
			break;

		case EType.Icon:
			content = UI.Icon(data?.ToString());
			break;

		case EType.Custom:
			content = MakeCustomContent(data);
			break;
		}

		mCell[row, col].Background = GetBackground(row, Col);
		mCell[row, col].ToolTip = GetTooltip(row, col);
		// Replacing the child also removes an edit box that was open in this cell.
		mCell[row, col].Child = content;
	}
}
}
