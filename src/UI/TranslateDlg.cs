/*
 * Modal dialog that edits a language-to-text dictionary in place, with one text box per language
 * in FX.Languages. The current language's row shows the seed text in bold; other rows show any
 * existing entries. Run builds and shows the dialog, and its two buttons write straight into the
 * caller's dictionary as they act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Flux
{
	class TranslateDlg : FXWindow
	{
		TranslateDlg(Dictionary<ELanguage, string> table, string seed)
		{
			this.Resizeable();

			mTable = table;
			mSeed  = seed;

			Init(3013.XL(), EFlag.PosMemo | EFlag.Translucent | EFlag.PositionToMouse |
							EFlag.SizeToContent | EFlag.CloseOnEsc | EFlag.Modal);

			Grid grid = new() { Margin = Geo.Thk(6) };

			grid.AddColumn(Double.NaN, GridUnitType.Auto)
				.AddColumn(Double.NaN, GridUnitType.Auto);

			foreach (var lang in FX.Languages)
			{
				int row = grid.RowDefinitions.Count;

				TextBlock block = new()
				{
					Text=lang.Item2,
					TextAlignment=TextAlignment.Right,
					Margin = Geo.Thk(0, 1, 4, 1)
				};

				grid.AddRow(Double.NaN, GridUnitType.Auto)
					.Add(block, row, 0);

				TextBox box = new()
				{
					MinWidth = 150,
					Margin = Geo.Thk(1, 1, 1, 2),
					BorderThickness = Geo.Thk(0)
				};
				
				mBoxes[lang.Item1] = box;
				grid.Add(box, row, 1);

				// The current-language row shows the seed rather than any stored entry.
				if (lang.Item1 == FX.Env.Language)
				{
					box.Text = mSeed;
					box.FontWeight = FontWeights.Bold;
				}
				else if (mTable.TryGetValue(lang.Item1, out var trans))
				{
					box.Text = trans;
				}
			}

			Panel.Add(grid, Dock.Top);

			var br = new UniformGrid() { Columns=2, Rows=1 }; 

			var butADD = MakeButton(3014.XL()).SetTooltip(3016).SetMargin(2, 4, 2, 2);
			var butDEF = MakeButton(3015.XL()).SetTooltip(984).SetMargin(2, 4, 2, 2);
			butADD.Background = butDEF.Background = FBrush.CtrlBgrd;

			// Adding is unavailable when the seed has no known translations.
			if (mSeed.AllTranslations() == null)
				butADD.IsEnabled = false;

			butADD.Click += AddTranslations;
			br.Add(butADD);

			butDEF.Click += ResetTranslations;
			br.Add(butDEF);

			Panel.Add(br, Dock.Top);
		}

		/// <summary>
		/// Fills only blank boxes from the seed's known translations and stores those values, so
		/// existing entries are not overwritten.
		/// </summary>
		void AddTranslations(object sender, RoutedEventArgs e)
		{
			var all = mSeed.AllTranslations();

			if (all != null)
			{
				foreach (var kv in all)
				{
					var box = mBoxes[kv.Key];
					if (box.Text.IsBlank())
					{
						box.Text = kv.Value;
						mTable[kv.Key] = kv.Value;
					}
				}
			}
		}

		void ResetTranslations(object sender, RoutedEventArgs e)
		{
			// ToList copies the keys so entries can be removed during the loop; every entry except
			// the current language is dropped and its box cleared.
			foreach (var kv in mTable.Keys.ToList())
			{
				if (kv != FX.Env.Language)
				{
					mTable.Remove(kv);

					if (mBoxes.ContainsKey(kv))
						mBoxes[kv].Text = "";
				}
			}
		}

		public static void Run(string seed, Dictionary<ELanguage, string> table)
		{	
			BA.RunDialog(new TranslateDlg(table, seed));
		}

		/// <summary>
		/// Text box for each language, filled in the constructor and looked up by the button
		/// handlers.
		/// </summary>
		Dictionary<ELanguage, TextBox> mBoxes = new Dictionary<ELanguage, TextBox>();

		Dictionary<ELanguage, string>	mTable;
		string							mSeed;
	}
}
