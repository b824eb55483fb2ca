/*
 * Turns report drawing calls into WPF elements for a Canvas. Shapes become one Path per call,
 * bitmaps become an Image, and text becomes a clipped Border around a TextBlock. Each element goes
 * to the constructor's sink together with the item set by StartItem, so StartItem must come before
 * drawing. Setters change state that later draw calls read, and the brushes and Pen are built
 * lazily and dropped when a value they depend on changes. All coordinates pass through mXfm, which
 * PushMatrix and PopMatrix manage as a stack.
 */
namespace Flux
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Composites;
	using System.Linq;
	using Atks;

	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Windows.Shapes;
	using System.Printing;
	using Path	= System.Windows.Shapes.Path;

	//................................................................
	// Report device that remembers the UIElements it creates

	public class WPFPageDevice : IPageDevice
	{
		ELCap					mLCap;
		ELJoin					mLJoin;
		ELType					mLType;
		EImgInterp				mImgInterp;
		Color32			mFillColor   = Color32.Nil;
		Color32			mStrokeColor = Color32.Black;
		Color32			mTextColor   = Color32.Black;
		string mFontFamily;
		bool					mBold;
		bool					mItalic;
		float					mStrokeWidth = 1f;
		ETextAlign				mAlignment   = ETextAlign.BaselineLeft;
		float					mFontSize    = 10f;
		int						mZLevel;
		int						mPageNo  = 1;
		Matrix2				mXfm 	 = Matrix2.Identity;

		Brush					mFillBrush;
		Brush					mStrokeBrush;
		Brush					mTextBrush;
		Pen						mPen;
		DashStyle[] mDash;
		/// <summary>
		/// Saved transforms; each PushMatrix needs a matching PopMatrix, since popping an empty
		/// Stack throws InvalidOperationException.
		/// </summary>
		Stack<Matrix2>		mXfmStack = new ();

		//A single report item can cause many UIElements to be created.
		//To maintain the (E,UIElements) correspondence, we need to keep
		//track of the item, and pass it along together with each element
		//created. Thus, all applications of a DevicePen need to pass a 
		//UIElement sink (together with an (arbitrary) item).
		
		object					mItem;
		Action<object, FrameworkElement> mElemSink;	//sink is given the "current" item (object) and UIelem

		public WPFPageDevice(Action<object, FrameworkElement> elemSink)
		{
			mElemSink = elemSink;
		}
		
// IPageDevice ...................................................

		public event EventHandler PageChanged;

		public bool CanRenderU3D
		{
			get { return false; }
		}

		public double CurrentScale
		{
			get { return mXfm.M11; }
		}

		public void FirePageChanged()
		{
			if (PageChanged != null)
				PageChanged(null, EventArgs.Empty);
		}

		public Bound2 UsableRect {get; set;}

		public void DrawShape(Pline pline)
		{
			DrawShapes(new[]{ pline});
		}

		public void DrawRectangle(Bound2 b)
		{
			DrawShape(Pline.MakeRectangle(b));
		}

		public void DrawFigure(Figure figure, Bound2 rect)
		{
			// Vector figures in the au format are drawn as shapes; any other figure is placed as a
			// bitmap stretched to the transformed rect.
			if (figure.Fmt == Figure.EFmt.au)
			{
				DrawPlineArray(figure, rect);
				return;
			}
			rect *= mXfm;
			var img = new Image { Width = rect.Width, Height = rect.Height};
			if (mImgInterp == EImgInterp.Nearest)
				RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.NearestNeighbor);
			Canvas.SetLeft(img, rect.XMin);
			Canvas.SetTop(img, rect.YMin);
			img.Source = figure.Bitmap;
			mElemSink(mItem, img);
		}

		/// <summary>
		/// Decodes the figure data into polylines, maps their joint bound onto rect and draws them;
		/// rect is not multiplied by mXfm here because DrawShapes applies mXfm to every polyline
		/// afterward.
		/// </summary>
		private void DrawPlineArray(Figure figure, Bound2 rect)
		{
			using var s  = new MemoryStream(figure.Data);
			var a	= (Pline[]) AuCurl.Load(s);
			var bnd	= new Bound2(a);
			var m	= Matrix2.Map(bnd, rect, true);
			a.ForEach(p => p.Xform(m));
			DrawShapes(a);
		}

		public void DrawShapes(IEnumerable<Pline> plines)
		{
			// Geometry object (shared!)
			var geo = new StreamGeometry();
			// All polylines become figures of one StreamGeometry, so one call yields one Path with
			// a single stroke and fill.
			using (var gc = geo.Open())
				foreach (var pline in plines)
				{
					// The mXfm transform is applied to the Clone() result, not to pline itself.
					var p = pline.Clone().Xform(mXfm);

					gc.BeginFigure(p.P1.ToPoint(), true, !p.IsOpen);
					var extend = mLJoin == ELJoin.Round;
					for (int i = 0; i < p.Count; ++i)
					{
						var seg = p[i];
						// Curved segments become ArcTo calls with radius r on both axes; a
						// non-circle arc sets the large-arc flag when |AngularSpan| > π, so a 270°
						// arc (4.71 rad) takes the long way, and its sweep direction follows
						// IsCCW.
						if (seg.IsCurved)
						{
							var r = seg.Radius;
							var sz = new Size(r, r);
							// A full circle is split into two arcs through its midpoint, because a
							// WPF arc whose start and end points coincide draws nothing.
							if (seg.IsCircle)
							{
								gc.ArcTo(seg.Midpoint.ToPoint(), sz, 0, false,
										SweepDirection.Counterclockwise, true, true);
								gc.ArcTo(seg.B.ToPoint(), sz, 0, false,
									SweepDirection.Counterclockwise, true, true);
							}
							else
								gc.ArcTo(seg.B.ToPoint(), sz, 0,
									Math.Abs(seg.AngularSpan) > Math.PI,
									seg.IsCCW ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
									true, extend);
						}
						else
							gc.LineTo(seg.B.ToPoint(), true, extend);
					}
				}
			geo.Freeze();

			// The Path copies dashes, caps and join from the cached Pen but takes its thickness
			// from mStrokeWidth directly.
			var pen		= Pen;
			var path	= new Path {
				Stroke				= StrokeBrush,
				Fill				= FillBrush,
				Data				= geo,
				StrokeThickness		= mStrokeWidth,
				StrokeDashArray		= pen.DashStyle.Dashes,
				StrokeStartLineCap	= pen.StartLineCap,
				StrokeEndLineCap	= pen.EndLineCap,
				StrokeLineJoin		= pen.LineJoin
			};
			mElemSink(mItem, path);
		}

		public void DrawText(string text, Bound2 rect)
		{
			rect *= mXfm;
			var block = new TextBlock
			{
				Text		= text,					
				FontSize	= mFontSize * CurrentScale,
				Foreground	= TextBrush,
				FontFamily	= new FontFamily(mFontFamily),
				Margin		= Geo.Thk(0),
			};
			if (mBold  ) block.FontWeight = FontWeights.Bold;
			if (mItalic) block.FontStyle  = FontStyles.Italic;
			// mAlignment-1 is read as a grid three wide: the remainder picks the column and the
			// quotient the row, so 1 gives Left/Top, 5 gives Center/Center and 10 gives Left with
			// row 3, which falls to Bottom.
			switch ((int) (mAlignment-1)%3)
			{
			case 0:
				block.HorizontalAlignment = HorizontalAlignment.Left;
				break;
			case 1:
				block.HorizontalAlignment = HorizontalAlignment.Center;
				break;
			case 2:
				block.HorizontalAlignment = HorizontalAlignment.Right;
				break;
			}
			int v	= (int) (mAlignment - 1)/3;
			block.VerticalAlignment = v switch
			{
				(0) => VerticalAlignment.Top,
				(1) => VerticalAlignment.Center,
				_	=> VerticalAlignment.Bottom,
			};

			if (v == 3)	// kind of a hack to handle "bottom line" alignment
			{
				var ff = block.FontFamily;
				// FontFamily.Baseline and LineSpacing are fractions of the em size, so this bottom
				// margin is usually negative and moves the text down by the part below the
				// baseline; size 10, Baseline 0.9, LineSpacing 1.15 and scale 1 give -2.5.
				block.SetMargin(0, 0, 0, mFontSize*(ff.Baseline-ff.LineSpacing)* CurrentScale);
			}

			// The Border takes the transformed rect's size and clips, so text larger than rect is
			// cut off instead of spilling past it.
			var border = new Border
			{
				Width			= rect.Width,
				Height			= rect.Height,
				ClipToBounds	= true,
				Child			= block
			};
			Canvas.SetLeft(border, rect.XMin);
			Canvas.SetTop (border, rect.YMin);
			mElemSink(mItem, border);
		}

		// LineProperties
		public ELCap LineCap
		{
			// The cap, join, type and width setters clear mPen only on a real change, so setting
			// an unchanged value keeps the cached Pen.
			set	{ if (mLCap != value) {mLCap = value; mPen = null;} }
		}

		public ELJoin LineJoin
		{
			set	{ if (mLJoin != value) {mLJoin = value; mPen = null;} }
		}

		public ELType LineType
		{
			set { if (mLType != value)	{mLType = value;	mPen = null;} }
		}

		public EImgInterp ImgInterp
		{
			set	{mImgInterp = value;}
		}

		public Color32 FillColor
		{
			set
			{ 
				// A new fill color drops the cached brush, including one set by FillTexture;
				// setting the same color as before keeps the texture.
				if (mFillColor != value)
				{
					mFillColor = value;
					mFillBrush = null;
				}
			}
		}
		
		public string FillTexture
		{
			set { mFillBrush = UI.MakeTexBrush(value); }
		}

		public Color32 StrokeColor
		{
			set
			{
				if (mStrokeColor != value)
				{
					mStrokeColor = value;
					mStrokeBrush = null;
					mPen		 = null;
				}
			}
		}
		
		public Color32 TextColor
		{
			set
			{
				if (mTextColor != value)
				{
					mTextColor = value;
					mTextBrush = null;
				}
			}
		}

		public float StrokeWidth
		{
			set
			{
				if (!mStrokeWidth.EQ(value))
				{
					mStrokeWidth = value;
					mPen = null;
				}
			}
		}
		
		public ETextAlign Alignment
		{
			set	{mAlignment = value;}
		}

		public string FontFamily
		{
			set {mFontFamily = value;}
		}

		public float FontSize
		{
			set {mFontSize = value;}
		}

		public bool Bold
		{
			set {mBold = value;}
		}

		public bool Italic
		{
			set {mItalic = value;}
		}

		public int ZLevel
		{
			set {mZLevel = value;}	 
		}

		public int PageNo
		{
			get { return mPageNo; }
			set { mPageNo = value; }
		}

		public bool IsPaginatingDocument
		{
			get { return true; }
		}

		private Brush FillBrush
		{ 
			get { return mFillBrush ?? (mFillBrush = MakeBrush(mFillColor));} 
		}			

		private Brush StrokeBrush
		{
			// Strokes get an alpha of at least 1, so a stroke color with alpha 0 still yields a
			// brush with alpha 1, while fill and text keep alpha 0.
			get {return mStrokeBrush ?? (mStrokeBrush = MakeBrush(mStrokeColor, 1));} 
		}			

		private Brush TextBrush
		{
			get {return mTextBrush ?? (mTextBrush = MakeBrush(mTextColor));} 
		}			

		static private Brush MakeBrush(Color32 rgb, byte minAlpha = 0)
		{
			var b	= new SolidColorBrush(Color.FromArgb(Math.Max(rgb.A, minAlpha), rgb.R, rgb.G, rgb.B));
			b.Freeze();
			return b;
		}

		private	Pen Pen
		{
			get
			{
				if (mPen == null)
				{
					// The dash table is built once per device, holding one frozen DashStyle for
					// each ELType below Size; types without a pattern here use DashStyles.Solid.
					if (mDash == null)
					{
						mDash = new DashStyle[(int)ELType.Size];
						for (var type	= ELType.Solid; type < ELType.Size; ++type)
						{
							// WPF dash lengths are multiples of the pen thickness, so Dashed {3,3}
							// at width 2 draws 6-unit dashes with 6-unit gaps.
							double[] dash = null;
							switch (type)
							{
							case ELType.Dotted:
								dash = new [] {1D, 1D};
								break;
							case ELType.Dashed:
								dash = new [] {3D, 3D};
								break;
							case ELType.DashDot:
								dash = new [] {3D, 1D, 1D, 1D};
								break;
							case ELType.DashDot2:
								dash = new [] {3D, 1D, 1D, 1D, 1D, 1D};
								break;
							case ELType.Dash:
								dash = new [] {6D, 2D, 2D, 2D};
								break;
							case ELType.Dash2:
								dash = new [] {6D, 6D};
								break;
							case ELType.DashDot3:
								dash = new [] {6D, 1D};
								break;
							case ELType.DashDot4:
								dash = new [] {6D, 1D, 3D, 1D};
								break;
							}
							if (dash != null)
							{
								var v	= new DashStyle(dash, 0);
								v.Freeze();
								mDash[(int) type] = v;
							}
							else
								mDash[(int) type] = DashStyles.Solid;
						}
					}
					mPen = new Pen(StrokeBrush, mStrokeWidth) {DashStyle = mDash[(int) mLType]};
					switch (mLCap)
					{
					case ELCap.Flat:
						mPen.StartLineCap = mPen.EndLineCap = mPen.DashCap = PenLineCap.Flat;
						break;
					case ELCap.Round:
						mPen.StartLineCap = mPen.EndLineCap = mPen.DashCap = PenLineCap.Round;
						break;
					case ELCap.Square:
						mPen.StartLineCap = mPen.EndLineCap = mPen.DashCap = PenLineCap.Square;
						break;
					}
					switch (mLJoin)
					{
					case ELJoin.Miter:
						mPen.LineJoin = PenLineJoin.Miter;
						break;
					case ELJoin.Round:
						mPen.LineJoin = PenLineJoin.Round;
						break;
					case ELJoin.Bevel:
						mPen.LineJoin = PenLineJoin.Bevel;
						break;
					}
				}
				mPen.Freeze();
				return mPen;
			}
		}
		
// DeviceBase ...................................................

		public void StartItem(object item)
		{
			mItem = item;
		} 

		public object CurrentItem
		{ 
			get { return mItem; }
		}

		public void PopMatrix()
		{
			mXfm = mXfmStack.Pop();
		}

		public void PushMatrix(Matrix2 mat)
		{
			mXfmStack.Push(mXfm);
			// The new transform is mat composed with the current one, so nested pushes accumulate.
			mXfm = mat * mXfm;
		}

		public void StartDoc(string signature, string fontFamily, float fontSize)
		{
		}

		public void StartPage(float xPage, float yPage)
		{
			++mPageNo;
			FirePageChanged();
		}

		public void EndDoc()
		{ 
		}

		public void EndItem()
		{ 
		}

		public void EndPage()
		{ 
		}
	}
}
