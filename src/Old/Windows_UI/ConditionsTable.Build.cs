using System.Windows;
using System.Windows.Controls;

namespace Flux
{
	partial class ConditionsTable
	{
		/// <summary>Lays out the conditions of the page of this table's kind: one column a condition (after the column of
		/// row headers), one row a field, then the rows of the geometry size, the layer and the settings button.</summary>
		private void BuildTable()
		{
			Children.Clear();
			RowDefinitions.Clear();
			ColumnDefinitions.Clear();

			var conds = Page.Conditions.Where(MatchesKind).ToList();
			var fields = Page.Owner.Fields;

			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			foreach (var _ in conds)
				AddColumn();

			int row = 0;
			AddRow();
			AddRowHeader("", row);
			for (int i = 0; i < conds.Count; i++)
				AddCell(conds[i].Name, row, i + 1);

			foreach (var field in fields)
			{
				AddRow();
				AddRowHeader(field.Name, ++row);
				for (int i = 0; i < conds.Count; i++)
				{
					var lv = conds[i][field.Name];
					if (lv == null)
					{
						lv = new LaserDBFieldValue(field);
						conds[i].Values.Add(lv);
					}
					var control = MakeControl(lv, false);
					if (control != null)
						AddCell(control, row, i + 1);
				}
			}

			AddRow();
			AddRowHeader("Geometry size", ++row);
			for (int i = 0; i < conds.Count; i++)
				AddGeomCell(conds[i], row, i + 1);

			AddRow();
			AddRowHeader("Layer", ++row);
			for (int i = 0; i < conds.Count; i++)
				AddLayerCell(conds[i], row, i + 1);

			AddRow();
			AddRowHeader("", ++row);
			for (int i = 0; i < conds.Count; i++)
				AddSettingsCell(conds[i], row, i + 1);

			AddSeparators();
		}
	}
}
