/*
 * Shows a list of FinishRule entries as an editable grid of four columns (enabled checkbox,
 * contour flags, size text, after-cut action) and edits that list in place. Each add, delete or
 * move calls Render with the row the affected rule now occupies and then raises the modified
 * event.
 */
using System.Collections.Generic;
using System.Linq;
namespace Flux
{

	//................................................................
	// FinishRulesTable

	class FinishRulesTable: FTable
	{
		private readonly List<FinishRule> mRules;

		public FinishRulesTable(List<FinishRule> rules)
		{
			mRules = rules;
			// A null list is replaced by an empty one, which the caller only reaches through
			// Rules.
			if (mRules == null)
				mRules = new List<FinishRule>();
			Render(-1);
		}

		public List<FinishRule> Rules => mRules;
		
		public void AddNewRule()
		{
			mRules.Add(new FinishRule() {Size = new Size2(9999, 9999) });
			Render(mRules.Count-1);
			RaiseModifiedEvent();
		}
		
		public void DeleteRule()
		{
			int row	= Row;
			if (row >= 0 && row < mRules.Count)
			{
				mRules.RemoveAt(row);
				// Deleting the last row moves the row index to the new last rule, or to -1 when
				// the list is now empty.
				if (row >= mRules.Count)
					row = mRules.Count-1;
				Render(row);
				RaiseModifiedEvent();
			}
		}
		
		public void MoveDown()
		{
			int row	= Row;
			if (row >= 0 && row < Rows-1)
			{
				var o	= mRules[row+1];
				mRules[row+1]	= mRules[row  ];
				mRules[row  ]	= o;
				Render(row+1);
				RaiseModifiedEvent();
			}
		}
		
		public void MoveUp()
		{
			int row	= Row;
			if (row > 0)
			{
				var o	= mRules[row-1];
				mRules[row-1]	= mRules[row  ];
				mRules[row  ]	= o;
				Render(row-1);
				RaiseModifiedEvent();
			}
		}

		protected override	string[]	ColName	 => new[]
		{
			"", MiscExtensions.XL(6186), MiscExtensions.XL(6187), MiscExtensions.XL(6188)
		};

		protected override EType[]		ColType	 => new[]
		{
			EType.Checkbox, EType.Enumeration, EType.Text, EType.Enumeration
		};

		protected override double[]		ColWidth => new[]
		{
			  30.0, 150.0, 120.0, 150.0
		};

		protected override int			Rows	 => mRules.Count;

		protected override object Get(int row, int col)
		{
			var rule = mRules[row];
			switch (col)
            {
				case 0: return !rule.Disabled;
				case 1: return rule.ContFlags;
				case 2:
				{
					// Sizes are stored in millimetres and shown in inches with one decimal when
					// UI.Inch is set, so 254 mm shows as 10.
					if (UI.Inch)
						return new Size2(rule.Size.X/25.4, rule.Size.Y/25.4).ToS(1);
					return rule.Size.ToS();
				}
				case 3: return rule.Action;
			}
			return "";
		}
				
		protected override bool Set(int row, int col, object value)
		{
			var rule = mRules[row];
			switch (col)
			{
				case 0:
					rule.Disabled = !(bool)value;
					break;
				case 1:
					rule.ContFlags = (FinishRule.EContourFlags)value;
					break;
				case 2:
				{
					// Splits on 'x' and divides each part by UI.UnitScale: "300x200" yields two
					// values and a 300 by 200 size, while "150" yields a square 150 by 150 size.
					var sizes = value.ToString().Split('x').Select(a => a.ToDouble() / UI.UnitScale).ToArray();
					if (sizes.Length == 2)
						rule.Size = new Size2(sizes[0], sizes[1]);
					else if (sizes.Length > 0)
						rule.Size = new Size2(sizes[0], sizes[0]);
					break;
				}
				case 3:
					rule.Action = (EAfterCut)value;
					break;
			}
			mRules[row] = rule;
			return true;
		}
	}
}
