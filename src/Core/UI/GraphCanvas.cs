/*
 * Hosts a WPF Canvas in a user control so callers can place dots, lines, polylines and text at
 * drawing coordinates without managing layout themselves. Every add or remove clears the cached
 * bounding rectangle and requests a new measure. During measure the rectangle is rebuilt from each
 * child's position and desired size and grown by the border. The canvas is then shifted so that
 * the rectangle's top-left corner sits at the control's origin, and the control asks for exactly
 * that rectangle's size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Flux
{	public class GraphCanvas : UserControl
	{	////////////////////////////////////////////////////////////////////////
		

		public GraphCanvas()
		{	Content = mCanv;
		}
		public double Border {set {mBorder = value; InvalidateMeasure();}}
		public Point2 MousePos => Mouse.GetPosition(mCanv).ToPoint2();


		public UIElement AddDot(Point2 p0, Brush stroke, double radius)
		{	var elem = new Ellipse{Width = 2 * radius, Height = 2 * radius, Fill = stroke};
			return Add(elem, p0.X - radius, p0.Y - radius);
		}
		public UIElement AddLine(Point2 p0, Point2 p1, Brush stroke, double thickness, ELType ltype = ELType.Solid) => AddTrace([p0, p1], stroke, thickness, ltype);
		public void AddText(string text, Point2 pt, double height, Brush fgrd, ETextAlign align)
		{	var elem = new TextBlock{Text = text, Foreground = fgrd, FontSize = height, FontFamily = new FontFamily("Segoe UI")};
			elem.Measure(new Size(double.MaxValue, double.MaxValue));
			var size = elem.DesiredSize;
			// align is read as a 1-based 3x3 grid: align%3 picks the horizontal offset and
			// (align-1)/3 picks the vertical one; for example 5 gives 5%3=2 and (5-1)/3=1, so both
			// offsets are half the size and the text is centred on pt.
			var x = (int)align%3 switch {0=>size.Width, 2=>size.Width/2, _=>0.0};
			var y = ((int)align-1)/3 switch {2=>size.Height, 1=>size.Height/2, _=>0.0};
			Add(elem, pt.X-x, pt.Y-y);
		}
		public UIElement AddTrace(IList<Point2> pts, Brush stroke, double thickness, ELType ltype = ELType.Solid)
		{	var sg = new StreamGeometry();
			// The geometry is rebuilt relative to the bounding box's minimum corner, and the Path
			// is placed at that corner below, so together they reproduce the original coordinates
			// while the element's own bounds start at zero.
			var extents = new Bound2(pts);
				var vec0   = Geo.V2(extents.XMin, extents.YMin);
			var points = pts.Select(a=>new System.Windows.Point(a.X - vec0.X, a.Y - vec0.Y)).ToList();
			using(var cntx = sg.Open())
			{	cntx.BeginFigure(points[0], true, false);
				for(int i = 1; i < pts.Count; i++)
					cntx.LineTo(points[i], true, true);
			}
			sg.Freeze();
			var elem = new Path{Stroke = stroke, StrokeThickness = thickness
				, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round
				, Data = sg
				};
			if(ltype != ELType.Solid)
			{	var dashes = Geo.GetDashArray(ltype);
				// For dotted lines the second entry of the dash array is overridden with 2.
				if(ltype == ELType.Dotted)
					dashes[1] = 2;
				var dashArray = new DoubleCollection(dashes);
				dashArray.Freeze();
				elem.StrokeDashArray = dashArray;
			}
			return Add(elem, extents.XMin, extents.YMin);
		}
		public void Remove(UIElement elem)
		{	int i = mCanv.Children.IndexOf(elem);
			// IndexOf returns -1 for an element that is not a child, and then nothing changes.
			if(i!=-1) {mCanv.Children.RemoveAt(i); mRect=Rect.Empty; InvalidateMeasure();}
		}
		private UIElement Add(UIElement elem, double x, double y)
		{	Canvas.SetLeft(elem, x);
			Canvas.SetTop(elem, y);
			mCanv.Children.Add(elem);
			mRect = Rect.Empty;
			InvalidateMeasure();
			return elem;
		}
		protected override Size MeasureOverride(Size constraint)
		{	base.MeasureOverride(constraint);
			var bnd = Rect;
			return new Size(bnd.Width, bnd.Height);
		}
		/// <summary>
		/// Cached union of all children's rectangles; Rect.Empty marks it stale and the next read
		/// rebuilds it.
		/// </summary>
		private Rect Rect
		{	get
			{	if(mRect.IsEmpty)
				{	foreach(var elem in mCanv.Children.OfType<UIElement>())
					{	elem.Measure(new Size(double.MaxValue, double.MaxValue));
						var x1 = Canvas.GetLeft(elem);
						var y1 = Canvas.GetTop (elem);
						var x2 = x1 + elem.DesiredSize.Width;
						var y2 = y1 + elem.DesiredSize.Height;
						mRect.Union(new System.Windows.Point(x1, y1));
						mRect.Union(new System.Windows.Point(x2, y2));
					}
					// With no children the rectangle stays empty, and WPF's Rect.Inflate throws on
					// Rect.Empty, so a zero rectangle at the origin is used instead.
					if(mRect.IsEmpty)
						mRect = new Rect(0, 0, 0, 0);
					mRect.Inflate(mBorder, mBorder);
					// Example: with border 5 and content from (100,50) to (200,80), the rectangle
					// becomes (95,45) with size 110x40, the canvas is shifted by (-95,-45), and
					// the desired size is 110x40.
					mCanv.RenderTransform = new TranslateTransform(-mRect.Left, -mRect.Top);
				}
				return mRect;
			}
		}
		////////////////////////////////////////////////////////////////////////
		private double mBorder;
		private readonly Canvas mCanv = new Canvas();
		private Rect mRect = Rect.Empty;
	}
}
