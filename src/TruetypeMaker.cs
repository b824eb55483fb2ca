/*
 * Turns a line of text into closed polylines from WPF text geometry and places them at P0 with a
 * typed angle. The outlines are built once for the current text, size, tolerance and typeface and
 * cached in mPlines. The cache is cleared whenever one of those changes. Position and angle are
 * applied only as a transform, both for the red preview and for the clones added to the drawing,
 * so moving or rotating needs no rebuild. A modal dialog picks the family and face and stores them
 * in the shared Font and Face fields.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;

namespace Flux
{
	internal sealed class TruetypeMaker : DwgWidget
	{
		/// <summary>
		/// These static settings outlive the widget, so the next text starts with the last size,
		/// text, font, tolerance and angle.
		/// </summary>
		private static double Size = Widget.AnInch;
		private static string Text = "Sample";
		public static string Font = "Arial";
		private static double Tolerance = (UI.Metric ? 0.5 : 0.5080);

		private List<Pline>? mPlines;
		private static double Angle = 0;

		//--------------------------------------------------|

		public static Typeface? Face;

		//--------------------------------------------------|

		public TruetypeMaker(Drawing2 dwg) : base(dwg, EMode.Truetype, 1, 604, 603)
		{
			//...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:...!...:||:
			Face ??= new FontFamily(Font).GetTypefaces().FirstOrDefault();

			SetInputType(2, EWidgetInput.Angle);
			Arg[2] = Angle;
			Arg[3] = Size;
			Arg[4] = Tolerance;
			// Box 5 is a button that opens the font dialog through PanelButtonClicked, and box 6
			// holds the text.
			SetInputType(5, EWidgetInput.Button);

			SetInputType(6, EWidgetInput.Text);
			TArg[6] = Text;
		}

		protected override void Completed()
		{
			// The outline is flipped first, because WPF text coordinates have y growing downward;
			// it is then rotated and moved to P0.
			Matrix2 xfm = Matrix2.VMirror * Matrix2.Rotation(Angle) * Matrix2.Translation(P0.X, P0.Y);
			// Cached outlines are cloned before transforming, so the cache stays in unplaced text
			// coordinates.
			Dwg.Entities.AddRange(Plines.Select(a => new E2Pline(a.Clone().Xform(xfm))));
			Set(3, Size, false);
		}

		protected override void DrawMore()
		{
			var layer = Lux.Layer;
			Lux.Layer = ELayer.Red;

			var xfm = Matrix2.VMirror * Matrix2.Rotation(Angle) * Matrix2.Translation(P0.X, P0.Y);
			Plines.ForEach(p => Lux.DrawPline(p.Clone().Xform(xfm)));

			Lux.Layer = layer;
		}

		protected override void OnMouse(int phase, bool click)
		{
			Set(0, P0, click);
			Redraw();
		}

		protected override void TypedIn(int box, double value)
		{
			switch (box)
			{
				case 0: P0 = P0.WithX(value); break;
				case 1: P0 = P0.WithY(value); break;
				case 2: Angle = value; break;
				// Size and tolerance change the outline, so they clear the cache; position and
				// angle change only the transform.
				case 3: Size = value; mPlines = null; break;
				case 4: Tolerance = value; mPlines = null; break;
			}

			Redraw();
		}

		protected override void TypedIn(int box, string value)
		{
			Text = value;
			mPlines = null;
			Redraw();
		}

		protected internal override void PanelButtonClicked(int box)
		{
			BA.RunDialog(new FontPick());
			mPlines = null;
			Redraw();
		}

		private List<Pline> Plines
		{
			get
			{
				// The outlines are built on first use. With no typeface, an empty list is cached
				// and nothing is drawn.
				if (mPlines == null)
				{
					mPlines = new();
					var tf = Face;
					if (tf == null) return mPlines;
					if (Size < 1e-6) Size = AnInch;
					var ft = new FormattedText(Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, Size, Brushes.Black, BA.DPIScale);
					// Curves are flattened into straight runs within the tolerance, clamped to
					// 0.01..100 in absolute units. Only line and polyline segments of the result
					// are read.
					var geo = ft.BuildGeometry(new(0, 0)).GetFlattenedPathGeometry(Tolerance.Clamp(0.01, 100), ToleranceType.Absolute);
					foreach (var fig in geo.Figures)
					{
						List<Point2> po = new() { fig.StartPoint.ToPoint2() };
						foreach (var seg in fig.Segments)
						{
							if (seg is LineSegment line) po.Add(line.Point.ToPoint2());
							else if (seg is PolyLineSegment poly) po.AddRange(poly.Points.Select(a => a.ToPoint2()));
						}

						// The loop walks backwards, so removing a repeated point doesn't shift
						// indexes still to be checked.
						for (int k = po.Count - 1; k >= 1; k--)
						{
							if (po[k].EQ(po[k - 1])) po.RemoveAt(k);
						}

						mPlines.Add(new Pline(po) { IsClosed = true });
					}
				}

				return mPlines;
			}
		}

		//--------------------------------------------------|

		private class FontPick : FXWindow
		{
			private readonly ListBox mFont;
			private readonly ListBox mFace;
			private readonly TextBlock mSample;

			public FontPick()
			{
				mFont = new() { Height = 400, MinWidth = 200, Margin = Geo.Thk(6, 0, 6, 6) };
				mFace = new() { MinWidth = 200, Margin = Geo.Thk(0, 0, 0, 6) };

				mSample = new()
				{
					Text = "ABCaby48",
					FontSize = 28,
					TextAlignment = TextAlignment.Center,
					Padding = Geo.Thk(4, 12, 4, 4),
				};

				Init(605.XL(), EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.SizeToContent | EFlag.CloseOnEsc | EFlag.Modal);

				// Families are sorted by name, and the current Font is preselected, or the first
				// entry if it isn't found.
				var fopts = Fonts.SystemFontFamilies.OrderBy(a => a.ToString()).ToArray();
				mFont.ItemsSource = fopts;
				// Handlers are attached before SelectedIndex is set, so the initial selection
				// already fills the face list.
				mFont.SelectionChanged += FontChanged;

				mFace.SelectionChanged += OnFaceChanged;

				mFont.SelectedIndex = Math.Max(fopts.IndexOf(a => a.ToString() == Font), 0);
				mFont.ScrollIntoView(mFont.SelectedItem);
				Panel.Add(mFont, Dock.Left);

				var right = new DockPanel() { Height = 400, Margin = Geo.Thk(0, 0, 6, 6) };
				Panel.Add(right, Dock.Right);
				right.Add(mSample, Dock.Bottom);
				right.Add(mFace, Dock.Top);
			}

			private void FontChanged(object sender, SelectionChangedEventArgs e)
			{
				var set = (FontFamily)mFont.SelectedItem;
				var faces = set.GetTypefaces().Select(a => new TypefaceWrap(a)).ToArray();
				mFace.ItemsSource = faces;
				// The current Face stays selected when the family has it; otherwise the first face
				// is selected. Font follows the chosen family at once.
				mFace.SelectedIndex = Math.Max(faces.IndexOf(a => Equals(a.TF, Face)), 0);
				Font = set.ToString();
			}

			private void OnFaceChanged(object sender, SelectionChangedEventArgs e)
			{
				// The selection can be null while the face list is being replaced.
				if (mFace.SelectedItem == null) return;
				var type = Face = ((TypefaceWrap)mFace.SelectedItem).TF;
				
				mSample.FontFamily = (FontFamily)mFont.SelectedItem;
				
				mSample.FontStretch = type.Stretch;
				mSample.FontStyle = type.Style;
				mSample.FontWeight = type.Weight;
			}
		}

		private class TypefaceWrap
		{
			public readonly Typeface TF;
			public TypefaceWrap(Typeface tf) { TF = tf; }

			/// <summary>
			/// The list shows the face name for the current culture, falling back to en-us and then
			/// to the first name stored.
			/// </summary>
			public override string ToString()
			{
				var strings = TF.FaceNames;
				var xml = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
				if (!strings.TryGetValue(xml, out var res) &&
					!strings.TryGetValue(XmlLanguage.GetLanguage("en-us"), out res))
					res = strings.First().Value;

				return res;
			}
		}
	}
}
