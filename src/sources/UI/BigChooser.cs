/*
 * Shows a modal, borderless window that lists options as numbered cards and returns the zero-based
 * index of the card the user picks. The options list is read in pairs: each even entry becomes a
 * card's bold numbered title and the following entry becomes its description, so each card's Tag
 * is the pair index. Display builds the window and runs it through BA.RunDialog. It then reads
 * mChoice, which starts at the default and is overwritten by number keys, Return, a click or
 * Escape (-1) just before Close. Selection tracks the highlighted card for both mouse hover and
 * the arrow keys.
 */
using System.Collections.Generic;
using Brushes = System.Windows.Media.Brushes;
using Brush = System.Windows.Media.Brush;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flux
{
	public class BigChooser : FXWindow
	{
		/// <summary>
		/// Starts at -1 so that the first assignment of Selection, from the default, is not skipped
		/// by the setter's equality check.
		/// </summary>
		private int mSelection;
		private readonly List<Border> mChoices;
		private readonly bool mNoEscape;
		/// <summary>
		/// Result handed back by Display; if the window closes without a handled key or click it
		/// still holds nDefault.
		/// </summary>
		private int mChoice;

		public static int Display(string caption, string header, IList<string> options, int nDefault, bool noEscape, object uielem)
		{
            FrameworkElement? fwe = uielem as FrameworkElement;
            BigChooser win = new BigChooser(caption, header, options, nDefault, noEscape, fwe);
            BA.RunDialog(win);
			return win.mChoice;
		}

		private BigChooser(string caption, string header, IList<string> choices, int nDefault, bool noEscape, FrameworkElement? elem)
		{
			mSelection = -1;
			mChoices = new List<Border>();
			mChoice = nDefault;
			mNoEscape = noEscape;

			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStyle = WindowStyle.None;
			ResizeMode = ResizeMode.NoResize;
			Background = Theme.MsgBoxBgrd.ToBrush();
			Owner = BA.MainWin;

			DockPanel dpMain = new DockPanel();
            Content = dpMain;

            DockPanel dpRight = new DockPanel();
			dpMain.Add(dpRight, Dock.Top);

			TextBlock tbIcon = UI.MakeTextBlock("*", Theme.EFont.IBody);
			tbIcon.Foreground = Color32.Gray(81).ToBrush();
			tbIcon.FontSize = 96;
			dpRight.Add(tbIcon.SetMargin(0, 0, 24, 16), Dock.Right);

			Brush foreLo = Theme.MsgBoxTextColor.ToBrush();
			TextBlock tbCaption = UI.MakeTextBlock(caption, Theme.EFont.IBody);
			tbCaption.Foreground = foreLo;
			dpRight.Add(tbCaption.SetMargin(24, 16, 24, 6), Dock.Top);

			TextBlock tbHeader = UI.MakeTextBlock(header);
			tbHeader.Foreground = foreLo;
			dpRight.Add(tbHeader.SetMargin(24, 8, 24, 4), Dock.Top);
			Brush foreHi = Theme.MsgBoxHighlightTextColor.ToBrush();

			if (elem != null)
			{
				elem.SetMargin(24, 8, 24, 8);
				dpRight.Add(elem, Dock.Top);
			}

			// Steps by two because each card consumes a title at i and a description at i + 1; for
			// example, four strings give two cards tagged 0 and 1 and labelled "1." and "2.".
			for (int i = 0; i < choices.Count; i += 2)
			{
				DockPanel dp = new DockPanel { Margin = Geo.Thk(6,6,6,10) };

				Border? b = new Border { Child = dp, BorderThickness = Geo.Thk(1), Background = Theme.MsgBoxBgrd.ToBrush(), Tag=i/2 };

                TextBlock tbLo = UI.MakeTextBlock($"{(i / 2 + 1)}. {choices[i]}");
				tbLo.Foreground = foreHi;
				tbLo.FontWeight = FontWeights.Bold;
				dp.Add(tbLo.SetMargin(0, 0, 0, 2), Dock.Top);

				TextBlock tbHi = UI.MakeTextBlock(choices[i + 1]);
				tbHi.Foreground = foreLo;
				dp.Add(tbHi, Dock.Top);

				dpMain.Add(b.SetMargin(18, 6, 18, 0), Dock.Top);

				b.MouseEnter += OnMouseEnter;
				b.MouseLeftButtonDown += OnMouseClick;
				mChoices.Add(b);
			}

			dpMain.Add(new Border { Height = 16 }, Dock.Top);
			// Highlights the default card; a default outside 0..count-1 matches no card, so
			// nothing is highlighted.
			Selection = mChoice;

			FX.SetWindowPositionFromTopLeft(this, 64, 128);
			KeyDown += OnKeyDown;

            // Focus is requested through BA.After, and KeyDown only fires while this window has
            // keyboard focus.
            BA.After(10, () => Focus());
            dpMain.Add(new Border(), Dock.Bottom);
        }

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				// Keys 1 to 5 map to indices 0 to 4; keys 3 to 5 are ignored when fewer cards
				// exist, while 1 and 2 are not checked against the count.
				case Key.D1:
					mChoice = 0;
					Close();
					break;
				case Key.D2:
					mChoice = 1;
					Close();
					break;
				case Key.D3:
					if (mChoices.Count < 3)
						break;
					mChoice = 2;
					Close();
					break;
				case Key.D4:
					if (mChoices.Count < 4)
						break;
					mChoice = 3;
					Close();
					break;
				case Key.D5:
					if (mChoices.Count < 5)
						break;
					mChoice = 4;
					Close();
					break;
				case Key.Up:
					// Arrow keys shift the highlight by -1 or +1 through Wrap, with the card count
					// as the range.
					Selection = Selection.Wrap(mChoices.Count, -1);
					break;
				case Key.Down:
					Selection = Selection.Wrap(mChoices.Count, 1);
					break;
				case Key.Return:
					// Takes the highlighted card, which is -1 if no card has been highlighted.
					mChoice = Selection;
					Close();
					break;
				case Key.Escape:
					// With noEscape set, Escape does nothing, so Display cannot return -1 through
					// this key.
					if (!mNoEscape)
					{
						mChoice = -1;
						Close();
					}
					break;
			}
		}

		private void OnMouseClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			// Tag holds the pair index assigned when the card was built.
			mChoice = (int)((Border)sender).Tag;
			Close();
		}

		private void OnMouseEnter(object sender, MouseEventArgs e) => Selection = (int)((Border)sender).Tag;

		private int Selection
		{
			get => mSelection;
			set
			{
				// Skips repainting when the highlight has not moved.
				if (mSelection == value)
					return;
				// Repaints every card: the selected one gets a dark gray fill and a visible
				// border, and all others go back to the theme background with a transparent
				// border.
				for (int i = 0; i < mChoices.Count; i++)
				{
					Border b = mChoices[i];
					b.Background = i == value ? Color32.Gray(32).ToBrush() : Theme.MsgBoxBgrd.ToBrush();
					b.BorderBrush = i == value ? Color32.Gray(96).ToBrush() : Brushes.Transparent;
				}

				mSelection = value;
			}
		}
    }
}
