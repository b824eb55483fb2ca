using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux
{
	/// <summary>A table turned on its side: a row per property (under group headings), a column per item (an op of
	/// BendSettingsDlg's BSheet). Choices show as combo boxes, values as text boxes in the current unit; a typed value
	/// is checked against the row's range, and with EditAllRows it is set in every column of the row.</summary>
	public class FXRotTable : Border
	{
		public FXRotTable(FXRotTableData data)
		{
			mData = data;
			data.Table = this;
			Child = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = mGrid };
			Build();
		}

		/// <summary>An edit sets the value in all the columns of its row</summary>
		public bool EditAllRows { get; set; }

		/// <summary>Shows a cell's value again (after an edit of another cell changed it)</summary>
		public void Refresh(object row, int col)
		{
			if (mCells.TryGetValue((row, col), out var ctl)) Show(ctl, row, col);
		}

		void Build()
		{
			int cols = mData.Cols;
			mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			for (int c = 0; c < cols; c++)
				mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(mData.ColWidth) });
			mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			AddRow();
			for (int c = 0; c < cols; c++)
				Put(new TextBlock { Text = mData.ColName(c), FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center }, c + 1);

			foreach (var group in mData.Groups)
			{
				AddRow();
				var head = new TextBlock { Text = group.XL(), FontWeight = FontWeights.Bold, Margin = Geo.Thk(0, 8, 0, 2) };
				Put(head, 0);
				Grid.SetColumnSpan(head, cols + 2);
				foreach (var row in mData.Rows(group))
				{
					AddRow();
					Put(new TextBlock { Text = mData.GetPrintable(row) ?? row.XL(), Margin = Geo.Thk(12, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center }, 0);
					for (int c = 0; c < cols; c++)
					{
						var ctl = MakeCell(row, c);
						mCells[(row, c)] = ctl;
						Put(ctl, c + 1);
					}
					Put(new TextBlock { Text = UI.GetUnitLegend(mData.GetSemantics(row)) ?? "", Margin = Geo.Thk(4, 2, 0, 2), VerticalAlignment = VerticalAlignment.Center }, cols + 1);
				}
			}
		}

		Control MakeCell(object row, int col)
		{
			Control ctl;
			if (mData.GetScope(row, col) is { } scope)
			{
				var combo = new ComboBox { ItemsSource = scope };
				combo.SelectionChanged += (_, _) =>
				{
					if (!mShowing && combo.SelectedItem is { } v) Commit(row, col, v);
				};
				ctl = combo;
			}
			else
			{
				var box = new Controls.FXTextBox();
				box.LostKeyboardFocus += (_, _) => Typed(box, row, col);
				box.KeyDown += (_, e) =>
				{
					if (e.Key == Key.Enter) { Typed(box, row, col); e.Handled = true; }
					else if (e.Key == Key.Escape) Show(box, row, col);
				};
				ctl = box;
			}
			ctl.Margin = Geo.Thk(1);
			Show(ctl, row, col);
			return ctl;
		}

		void Show(Control ctl, object row, int col)
		{
			mShowing = true;
			var v = mData.GetData(row, col);
			bool ro = mData.IsReadOnly(row, col);
			if (ctl is ComboBox combo)
			{
				combo.SelectedItem = v;
				combo.IsEnabled = !ro && v != null;
			}
			else if (ctl is TextBox box)
			{
				double scale = UI.GetScale(mData.GetSemantics(row));
				box.Text = UI.ToS(v, scale, scale < 0.1 ? 4 : 2);
				box.IsReadOnly = ro || v == null;
				box.IsEnabled = v != null;
			}
			mShowing = false;
		}

		/// <summary>A typed value: converted from the current unit to the type of the cell's value, refused (and the old
		/// value shown) when it does not parse or lies outside the row's range</summary>
		void Typed(TextBox box, object row, int col)
		{
			if (box.IsReadOnly) return;
			var old = mData.GetData(row, col);
			double scale = UI.GetScale(mData.GetSemantics(row));
			if (box.Text == UI.ToS(old, scale, scale < 0.1 ? 4 : 2)) return;
			object value = box.Text;
			if (old is not string)
			{
				if (!BA.TryParse(box.Text, out double d)) { Show(box, row, col); return; }
				d /= scale;
				mData.GetRange(row, col, out double min, out double max);
				if (d < min || d > max) { FX.Out(EOut.Err, $"{min.ToS()} … {max.ToS()}"); Show(box, row, col); return; }
				value = old switch { float => (float)d, int => (int)Math.Round(d), _ => (object)d };
			}
			Commit(row, col, value);
		}

		void Commit(object row, int col, object value)
		{
			var cols = EditAllRows ? Enumerable.Range(0, mData.Cols).Where(c => !mData.IsReadOnly(row, c)) : [col];
			foreach (int c in cols.ToList())
				if (mData.SetData(row, c, value) || c == col)
					Refresh(row, c);
		}

		void AddRow() => mGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

		void Put(UIElement e, int col)
		{
			Grid.SetRow(e, mGrid.RowDefinitions.Count - 1);
			Grid.SetColumn(e, col);
			mGrid.Children.Add(e);
		}

		readonly FXRotTableData mData;
		readonly Grid mGrid = new();
		readonly Dictionary<(object Row, int Col), Control> mCells = [];
		bool mShowing;
	}
}
