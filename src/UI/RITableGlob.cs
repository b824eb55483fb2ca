/*
 * Builds the property panel for a report table in one of two modes, chosen by the table's
 * SelectedIndex. At -1 it lists each reportable property of the data source's element type as a
 * checkbox that adds or removes a column for it. With a column selected it edits that column's
 * name, expression, width and unit, and offers shifting, inserting, deleting and stepping between
 * columns. AllColProps reflects over the data source on each use and gives the order that
 * UseColumn and InsertColumn follow. Each change to the column list or to a column's settings
 * calls Hub.Modified on the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Flux
{
	public class RITableGlob : Glob
	{
		/// <summary>
		/// Whether a column was selected when this panel was built; ColumnEditing compares against
		/// it to decide on a refresh.
		/// </summary>
		bool       mColumnEditing;
		RITable    mTable;

		public RITableGlob(RITable table) : base(table)
		{
			mTable = table;
			mColumnEditing = table.SelectedIndex != -1;
		}

		public override void GetUI(List<GElement> set)
		{
			int col = mTable.SelectedIndex;

			// -1 means the table itself is being edited, so the column chooser is shown instead of
			// one column's settings.
			if (col == -1)
			{
				// List of available columns
				//
				set.Add(new GExpander(EGTag.ChooseColumns) { NoGang=true });

				foreach (var col_prop in AllColProps)
				{
					string         field = col_prop.Name;
					string         label = col_prop.Name.UnCamel();
					// field is declared inside the loop body, so each closure captures its own
					// copy and each checkbox toggles its own property.
					Action<bool>   func = b => UseColumn(field, b);
					var            rat   = col_prop.GetCustomAttribute<RepAttribute>();

					// A Tag on the RepAttribute supplies a translated label; otherwise the label
					// is UnCamel applied to the property name.
					if (rat != null && rat.Tag != null)
						label = rat.Tag.XL();

					set.Add(new GCheckBox(label, mTable.Cols.Any(a => a.Field == field), func));
				}

				set.Add(new GEndExpander(EGTag.ChooseColumns) { NoGang=true });
				set.Add(new GNavigate   (GNavigate.EDir.Down, EGTag.EditColumns, EditColumns));
				return;
			}
																
			set.Add(new GTextBox(EGTag.ColumnName, this, nameof(ColName)));
			set.Add(new GButton(EGTag.RITranslate, Translate));
			set.Add(new GTextBox(EGTag.RIExpr,     this, nameof(ColExpr)));
			set.Add(new GTextBox(EGTag.ColumnWidth, this, nameof(ColWidth), 1, 200, 1));
			set.Add(new GChoices(EGTag.ForceUnit,  this, nameof(Unit), nameof(Units)));

			// The ends are disabled (Left at column 0, Right at the last column), so ShiftColumn
			// never moves a column outside the list.
			set.Add(new GButton(EGTag.ShiftLeft,   () => ShiftColumn(-1)) { Disabled = col == 0 });
			set.Add(new GButton(EGTag.ShiftRight,  () => ShiftColumn(1))  { RightHalf=true, Disabled = col == mTable.Cols.Count - 1 });
			set.Add(new GButton(EGTag.Insert,      () => InsertColumn()));
			set.Add(new GButton(EGTag.Delete,      () => DeleteColumn())  { RightHalf=true });

			// ColExpr holds the bound property's name; properties of type Figure get extra aspect
			// ratio and stroke width settings.
			var prop = AllColProps.FirstOrDefault(a => a.Name == ColExpr);

			if (prop != null && prop.PropertyType.Name == "Figure")
			{
				set.Add(new GTextBox(EGTag.AspectRatio, this, nameof(AspectRatio), 0.1, 3, 0.1));
				set.Add(new GTextBox(EGTag.RIStrokeColor, this, nameof(StrokeWidth), 0.1, 6, 0.1));
			}
							
			set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.EditTable, EditTable));
			set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.PrevColumn, () => GotoColumn(-1)));
			set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.NextColumn, () => GotoColumn(1)));
		}

		protected override void OnDetach()
		{
			// A panel left in column mode after the selection has moved away from this table
			// returns the table to table mode.
			if (mTable.SelectedIndex != -1 && BHub.Selection != mTable)
				mTable.SelectedIndex = -1; // Edit table
		}

		protected override void OnObjPropChanged(object obj, EProp prop)
		{
			if (prop == EProp.Column)
				ColumnEditing = mTable.SelectedIndex != -1;
		}

		/// <summary>
		/// Selects the column before the removed one, or keeps index 0 when the first is removed;
		/// an emptied table returns to table mode. Example: deleting column 2 of 4 selects 1, and
		/// deleting the only column selects -1.
		/// </summary>
		void DeleteColumn()
		{
			int col = mTable.SelectedIndex;

			mTable.Cols.RemoveAt(col);

			if (col > 0)
			{
				--col;
			}

			if (mTable.Cols.Count == 0)
			{
				col = -1;
			}

			mTable.SelectedIndex = col;
			Hub.Modified(mTable);

			// The selection, and possibly the mode, has changed, so the panel is rebuilt.
			Refresh();
		}

		void EditColumns()
		{
			// With no columns the table stays in table mode.
			if (mTable.Cols.Count > 0)
				mTable.SelectedIndex = 0;
		}

		void EditTable()
		{
			mTable.SelectedIndex = -1;
			Glob.Refresh();
		}

		void GotoColumn(int delta)
		{
			int count = mTable.Cols.Count;
			int col = mTable.SelectedIndex;

			// Adding count before the modulo keeps the result non-negative, so stepping wraps both
			// ways: with 3 columns, -1 from column 0 gives (0+3-1)%3 = 2, and +1 from column 2
			// gives 6%3 = 0.
			mTable.SelectedIndex = (col + count + delta) % count;
		}

		/// <summary>
		/// Starting after the property whose name matches the selected column's Name, scans
		/// AllColProps with wrap-around for the first property no column binds yet, inserts a
		/// column for it just after the selection and selects it.
		/// </summary>
		void InsertColumn()
		{
			var  props = AllColProps.ToArray();
			int  index = props.IndexOf(a => a.Name == SelCol.Name);

			for (int j=0; j<props.Length; j++)
			{
				index = (index + 1) % props.Length;
				if (!mTable.Cols.Any(a => a.Field == props[index].Name))
					break;
			}

			mTable.Cols.Insert(mTable.SelectedIndex + 1, new RITable.Column(props[index]));
			Hub.Modified(mTable);

			mTable.SelectedIndex++;
		}

		void ShiftColumn(int n)
		{
			int col = mTable.SelectedIndex;
			// The column is taken out at col and put back at col+n, so it trades places with its
			// neighbour; shifting column 1 right leaves it at index 2.
			mTable.Cols.Insert(col + n, mTable.Cols.Pop(col));
			mTable.SelectedIndex += n;

			Hub.Modified(mTable);
		}

		void Translate()
		{
			var col = mTable.Cols[mTable.SelectedIndex];
			// The dialog fills this dictionary in place; an empty result is stored as null, so a
			// column without translations keeps no dictionary.
			var xl = col.NameXL ?? new Dictionary<ELanguage, string>();

			TranslateDlg.Run(col.Name, xl);

			if (xl.Count == 0)
				xl = null;

			col.NameXL = xl;
			Hub.Modified(mTable);
		}

		/// <summary>
		/// Keeps columns in AllColProps order: a new column goes just after the nearest earlier
		/// property that already has a column, or at index 0 when none does. Example: with
		/// properties A, B, C and columns for A and C, enabling B finds A at 0 and inserts at 1.
		/// Unchecking removes the first column bound to the field.
		/// </summary>
		void UseColumn(string field, bool use)
		{
			if (use)
			{
				List<PropertyInfo>  props = AllColProps.ToList();
				int                   here = props.FindIndex(a => a.Name == field);
				int                   prev = -1;

				for (int j = here - 1; j >= 0; j--)
				{
					prev = mTable.Cols.FindIndex(a => a.Field == props[j].Name);
					if (prev != -1)
						break;
				}

				mTable.Cols.Insert(prev + 1, new RITable.Column(props[here]));
			}
			else
			{
				var col = mTable.Cols.FirstOrDefault(a => a.Field == field);
						
				if (col != null)
					mTable.Cols.Remove(col);
			}

			Hub.Modified(mTable);
		}


		double AspectRatio
		{
			get => SelCol.AspectRatio;
			set
			{
				// Each setter below writes the selected column, narrowing doubles to float where
				// needed, and marks the table modified.
				SelCol.AspectRatio = (float)value;
				Hub.Modified(mTable);
			}
		}

		string ColName
		{
			get => SelCol.Name;
			set
			{
				SelCol.Name = value;
										
				// When translations exist, the entry for the current language is kept in step with
				// Name.
				if (SelCol.NameXL != null)
					SelCol.NameXL[FX.Env.Language] = value;

				Hub.Modified(mTable);
			}
		}

		string ColExpr
		{
			get => SelCol.Field;
			set
			{
				SelCol.Field = value;
				Hub.Modified(mTable);
			}
		}

		double ColWidth
		{
			get => SelCol.Width;
			set
			{
				SelCol.Width = (float)value;
				Hub.Modified(mTable);
			}
		}

		double StrokeWidth
		{
			get => SelCol.StrokeWidth;
			set
			{
				SelCol.StrokeWidth = (float)value;
				Hub.Modified(mTable);
			}
		}

		int Unit
		{
			get => SelCol.Unit;
			set
			{
				SelCol.Unit = value;
				Hub.Modified(mTable);
			}
		}

		/// <summary>
		/// Choice list for the unit picker, bound by name in GetUI.
		/// </summary>
		public string[] Units => 7517.XLSplit();



		IEnumerable<PropertyInfo> AllColProps
		{
			get
			{
				if (mTable.GetDataSource(mTable.Path) is object orgs)
				{
					// An array yields its element type; any other source is taken to be generic
					// and its first type argument is used.
					Type eType = orgs.GetType().GetElementType() ?? orgs.GetType().GetGenericArguments()[0];

					const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

					foreach (var prop in eType.GetProperties(flags))
					{
						RepAttribute rat = prop.GetCustomAttribute<RepAttribute>();

						if (rat == null)
							continue;

						// BtnTag classifies the property; table and image properties are excluded
						// from the column choices.
						var butt = new ReportFrame.BtnTag(prop, "", "");

						if (butt.Kind == ReportFrame.EBtnTag.TableProperty ||
							butt.Kind == ReportFrame.EBtnTag.ImageProperty ||
							rat == null)
							continue;

						yield return prop;
					}
				}
			}
		}

		RITable.Column SelCol
		{
			get
			{
				// Clamping lets table mode (-1) read the first column.
				int col = mTable.SelectedIndex.Clamp(0, mTable.Cols.Count-1);
				return mTable.Cols[col];
			}
		}

		/// <summary>
		/// Setter only; refreshes when the new mode differs from mColumnEditing.
		/// </summary>
		bool ColumnEditing { set { if (value != mColumnEditing) Refresh(); } }
	}
}
