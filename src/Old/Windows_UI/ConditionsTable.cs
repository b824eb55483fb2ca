/*
 * Builds a WPF grid that shows laser conditions of one kind and lets the user edit them in place.
 * The constructor flag chooses pierce or cut. Editable cells keep the LaserCondition or
 * LaserDBFieldValue they edit in Tag. Each change handler reads that tag back, parses the text and
 * writes to the model only when the text is valid and in range. Otherwise the text stays in the
 * box and the model keeps its previous value.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Flux
{
	partial class ConditionsTable : Grid
	{
		public readonly LaserPageView Owner;
		public readonly LaserDBPage Page;
		public readonly bool Pierce;

		public ConditionsTable(LaserPageView owner, bool pierce)
		{
			Owner = owner;
			Page = owner.Page;
			Pierce = pierce;

			Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));

			BuildTable();

			SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right);
		}

		/// <summary>
		/// True for Pierce conditions in a pierce table and for Cut conditions otherwise; no other
		/// kind ever matches.
		/// </summary>
		private bool MatchesKind(LaserCondition a) => a.Kind == (Pierce ? ELaserConditionKind.Pierce : ELaserConditionKind.Cut);

		private void AddCell(string str, int row, int col)
		{
			AddCell(new TextBlock
				{
					Text = str,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(2),
				},
				row, col);
		}

		private void AddCell(UIElement elem, int row, int col)
		{
			Grid.SetColumn(elem, col);
			Grid.SetRow(elem, row);
			Children.Add(elem);
		}

		private void AddColumn()
		{
			ColumnDefinitions.Add(new ColumnDefinition()
			{
				Width = new GridLength(90),
			});
		}

		/// <summary>
		/// The shown size is GeomSize multiplied by UnitScale twice, and SizeTextChanged divides by
		/// the same factor. With a UnitScale of 2, a stored 10 shows as 40, and typing 40 stores 10
		/// again.
		/// </summary>
		private void AddGeomCell(LaserCondition cond, int row, int col)
		{
			TextBox tb = new TextBox
			{
				Text = (cond.GeomSize * UI.UnitScale * UI.UnitScale).ToS(UI.UnitPrecision),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				BorderThickness = new Thickness(0),
				Tag = cond,
			};
			// Subscribed after Text is set in the initializer, so filling in the starting value
			// does not call the handler and write back to the condition.
			tb.TextChanged += SizeTextChanged;
			AddCell(tb, row, col);
		}

		private void AddLayerCell(LaserCondition cond, int row, int col)
		{
			TextBox tb = new TextBox
			{
				Text = cond.Layer,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				BorderThickness = new Thickness(0),
				Tag = cond,
			};
			tb.TextChanged += LayerTextChanged;
			AddCell(tb, row, col);
		}

		private void AddRow()
		{
			RowDefinitions.Add(new RowDefinition()
			{
				Height = GridLength.Auto,
			});
		}

		private void AddRowHeader(string str, int row)
		{
			Border b;
			TextBlock tb;

			b = new Border()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Background = System.Windows.Media.Brushes.LightGray,
			};
			tb = new TextBlock
			{
				Text = str + " ",
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Center,
				FontWeight = FontWeights.Bold,
				TextAlignment = TextAlignment.Right,
				Margin = new Thickness(2),
			};
			b.Child = tb;
			Grid.SetColumn(b, 0);
			Grid.SetRow(b, row);
			Children.Add(b);
		}

		/// <summary>
		/// Reads the row and column counts when called, so rows or columns added afterwards get no
		/// lines. Each column gets a 1-pixel line on its right edge spanning all rows. Each row but
		/// the last gets one on its bottom edge spanning all columns.
		/// </summary>
		private void AddSeparators()
		{
			int cols = ColumnDefinitions.Count, rows = RowDefinitions.Count;

			for (int col = 0; col < cols; col++)
			{
				Rectangle r = new Rectangle
				{
					Width = 1,
					Fill = System.Windows.Media.Brushes.Gray,
					HorizontalAlignment = HorizontalAlignment.Right,
					VerticalAlignment = VerticalAlignment.Stretch,
					SnapsToDevicePixels = true,
				};
				Grid.SetColumn(r, col);
				Grid.SetRow(r, 0);
				Grid.SetRowSpan(r, rows);
				Children.Add(r);
			}
			for (int row = 0; row < rows - 1; row++)
			{
				Rectangle r = new Rectangle
				{
					Height = 1,
					Fill = System.Windows.Media.Brushes.Gray,
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Bottom,
					SnapsToDevicePixels = true,
				};
				Grid.SetColumn(r, 0);
				Grid.SetRow(r, row);
				Grid.SetColumnSpan(r, cols);
				Children.Add(r);
			}
		}

		/// <summary>
		/// The condition is kept in Tag so ConditionSettingsClicked knows which one to edit.
		/// </summary>
		private void AddSettingsCell(LaserCondition cond, int row, int col)
		{
			Button button = new Button
			{
				Content = 6048.XL(),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Tag = cond,
				BorderThickness = new Thickness(0),
				Padding = new Thickness(2),
			};
			button.Click += ConditionSettingsClicked;
			AddCell(button, row, col);
		}

		/// <summary>
		/// When asReadonly is set, returns a display-only TextBlock. Otherwise picks an editor by
		/// field type and allowed values, and returns null for a type the switch does not handle.
		/// </summary>
		private UIElement MakeControl(LaserDBFieldValue lv, bool asReadonly)
		{
			LaserDBField field = lv.Field;

			if (asReadonly)
			{
				string text = lv.Value.ToString();

				// if inches, convert from mm to in and format using current precision
				if (UI.Unit == EUnit.Inch && field.Type == LaserDBField.EFieldType.Float && field.MetricToInch != 1)
				{
					text = (lv.ValueF * field.MetricToInch).ToS(UI.UnitPrecision);
				}

				TextBlock tb = new TextBlock
				{
					Text = text,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(2),
				};

				return tb;
			}

			switch (field.Type)
			{
			case LaserDBField.EFieldType.Bool:
				CheckBox cb = new CheckBox
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
				};

				// IsChecked is bound to ValueB on the field value, so ticking the box reaches the
				// model through the binding with no handler.
				cb.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new System.Windows.Data.Binding("ValueB") { Source = lv });
				return cb;

			case LaserDBField.EFieldType.Float:
				if (field.AllowedFValues != null)
				{
					ComboBox combo2 = new ComboBox
					{
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Center,
						BorderThickness = new Thickness(0),
					};

					// SelectedItem is bound to ValueF, so a stored value shows as selected only
					// when it equals one of AllowedFValues.
					combo2.ItemsSource = field.AllowedFValues;
					combo2.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new System.Windows.Data.Binding("ValueF") { Source = lv });
					return combo2;
				}

				TextBox tbaa = new TextBox
				{
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Center,
					BorderThickness = new Thickness(0),
					Tag = lv,
				};
				// Unlike the read-only path, this multiplies whenever the unit is inches, which
				// changes nothing when MetricToInch is 1. With MetricToInch 0.5, a stored 10 shows
				// as 5, and FFieldModified turns a typed 6 into 12.
				double value = lv.ValueF;

				// if inches, convert from mm to in and format using current precision
				if (UI.Unit == EUnit.Inch)
					value *= field.MetricToInch;

				tbaa.Text = value.ToS(UI.UnitPrecision);
				tbaa.TextChanged += FFieldModified;

				return tbaa;

			case LaserDBField.EFieldType.ULong:
				if (field.AllowedSValues != null)
				{
					ComboBox combo = new ComboBox
					{
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Center,
						BorderThickness = new Thickness(0),
					};
					// Here ValueN is the index into AllowedSValues, bound through SelectedIndex.
					combo.ItemsSource = field.AllowedSValues;
					combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, new System.Windows.Data.Binding("ValueN") { Source = lv });
					return combo;
				}
				else if (field.AllowedNValues != null)
				{
					ComboBox combo = new ComboBox
					{
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Center,
						BorderThickness = new Thickness(0),
					};
					// Here ValueN is the value itself, bound through SelectedItem, so it must
					// equal one of AllowedNValues to show as selected.
					combo.ItemsSource = field.AllowedNValues;
					combo.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new System.Windows.Data.Binding("ValueN") { Source = lv });
					return combo;
				}
				else
				{
					TextBox tb = new TextBox
					{
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Center,
						BorderThickness = new Thickness(0),
						Tag = lv,
					};
					tb.Text = lv.ValueN.ToString();
					tb.TextChanged += NFieldModified;
					return tb;
				}
			}
			return null;
		}

		/// <summary>
		/// Opens a settings editor for the tagged condition. Once Run returns, rebases the
		/// condition's dictionary on a holder built from the page's dictionary, with the page
		/// owner's dictionary as its parent. A dictionary left with no entries is replaced by null.
		/// </summary>
		private void ConditionSettingsClicked(object sender, RoutedEventArgs e)
		{
			if (sender is not Button button)
				return;
			if (button.Tag is not LaserCondition lt)
				return;
			e.Handled = true;

			SheafEdit edit = new SheafEdit(new LaserConditionSettings(lt, Page), 6050, lt.Name, Owner, SheafEdit.ESpActions.None, false);

			edit.Run(new int[] {});
			Sheaf.Rebase(new SheafHolder("", Page.SHDict, new SheafHolder("", Page.Owner.SHDict)), lt.SHDict);
			if (lt.SHDict != null && lt.SHDict.Count == 0)
				lt.SHDict = null;
		}

		private void FFieldModified(object sender, TextChangedEventArgs e)
		{
			if (sender is not TextBox a)
				return;
			if (a.Tag is not LaserDBFieldValue b)
				return;

			LaserDBField field = b.Field;
			double t;
			if (!BA.TryParse(a.Text, out t))
				return;

			// Undoes the inch scaling from MakeControl before the range check, so FMin and FMax
			// are compared in the stored unit.
			if (UI.Inch)
				t /= field.MetricToInch;

			// Values outside FMin..FMax are ignored; an accepted double is narrowed to float when
			// stored.
			if (t.Between(field.FMin, field.FMax))
				b.ValueF = (float) t;
		}

		private void LayerTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is not TextBox tb)
				return;
			if (tb.Tag is not LaserCondition lt)
				return;

			lt.Layer = tb.Text;
		}

		private void NFieldModified(object sender, TextChangedEventArgs e)
		{
			if (sender is not TextBox a)
				return;
			if (a.Tag is not LaserDBFieldValue b)
				return;

			LaserDBField field = b.Field;
			int t;
			// Only text that parses as int and lies within NMin..NMax is stored; anything else
			// leaves ValueN as it was.
			if (int.TryParse(a.Text, out t) && t.Between(field.NMin, field.NMax))
				b.ValueN = t;
		}

		private void SizeTextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender is not TextBox tb)
				return;
			if (tb.Tag is not LaserCondition lt)
				return;

			double t;
			// Negative sizes are rejected, zero is accepted, and unparsable text changes nothing.
			if (BA.TryParse(tb.Text, out t) && t >= 0)
				lt.GeomSize = (float) (t / (UI.UnitScale * UI.UnitScale));
		}
	}
}
