/*
 * Implements an interactive measuring tool. Constructing a Measurer registers its mouse handler
 * and adds a view actor that redraws on zoom, and Detach reverses both. On each redraw the text,
 * geometry and blip lists are cleared, GenContent refills them, and the geometry is drawn on the
 * snap layer. The labels and values are then shown in two columns of a borderless floating window
 * near the mouse. Measure2D snaps the cursor to drawing geometry, and a left click stores that
 * snap as a reference. With a reference, readouts give distance and angle relative to it; without
 * one, they describe the entity under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using static System.Math;

namespace Flux
{
  public abstract class Measurer
	{
    /// <summary>
    /// Each entry holds a colour, a label and the formatted value. Text fills the list and
    /// ShowPanel turns it into the readout.
    /// </summary>
    protected readonly List<Tuple<Color32, string, string>>
                      mText = new();
    readonly List<Tuple<Color32, Pline>>
                      mGeom = new();
    readonly List<Tuple<Color32, Point2>>
                      mBlip = new();

    /// <summary>
    /// Colour arguments index this palette modulo its length, so colour 5 wraps back to Black.
    /// </summary>
    static readonly Color32[] sColors = { Color32.Black, Color32.Blue, Color32.Red, Color32.DarkGreen, Color32.Cyan };

	  /// <summary>
	  /// Counts measurers that were constructed and not yet detached. It is static, so it spans all
	  /// instances.
	  /// </summary>
	  static int cRunning;
    public static bool Running => cRunning > 0;

    SimpleVM				mVM;
    /// <summary>
    /// Static, so one floating window is shared by all measurers. It is reused on every redraw, and
    /// on Detach it is moved to Left = -1000 and hidden rather than closed.
    /// </summary>
    static Window		mPanel;
    protected double mScale;

    protected Measurer()
		{
      GLMouse.Register(OnMouse, EMouse.LDown | EMouse.Move);

      MiscActors.Add(mVM = new(OnDraw) { RedrawOnZoom = true, NoPick = true});
      cRunning++;
		}

    protected abstract void OnMouse(EMouse evt);
    protected abstract void GenContent();

    public virtual void Detach()
		{
      BA.After(1, () => LuxPanel.It.Surface.Cursor = System.Windows.Forms.Cursors.Arrow);

      if (mPanel != null)
        BA.After(1, () => { mPanel.Left = -1000; mPanel.Visibility = Visibility.Hidden; });

      // The null check makes Detach safe to repeat: a second call won't decrement cRunning again
      // or unregister the handler twice.
      if (mVM != null)
			{
        cRunning--;
        MiscActors.Remove(mVM);
        GLMouse.Unregister(OnMouse);
				mVM = null;
			}
		}

    void Text(int color, string key, object value, double scale)
		{
      // Only lengths (double, float, Point2) are multiplied by scale and rounded to 3 places;
      // other values are shown as they are. For example, 12.34567 with scale 1 becomes 12.346.
      if (value is double dv)
        value = (dv * scale).Round(3);
      else if (value is float fv)
        value = (fv * scale).Round(3);
      else if (value is Point2 pv)
        value = (pv * scale).ToS(3);

      // A space is added after each comma, so point text such as "10,20" reads "10, 20".
      string text = value.ToString().Replace(",", ", ");
      mText.Add(Tuple.Create(sColors[color % sColors.Length], key, text));
		}

    /// <summary>
    /// When no scale is given the value is converted with UI.UnitScale. Callers pass 1 for unitless
    /// values such as degrees and K-factor, and UnitScale squared for areas.
    /// </summary>
    protected void Text(int color, int key, object value, double? scale = null)
      => Text(color, key.XL(), value, scale ?? UI.UnitScale);

    protected void Text(int color, EGTag key, object value, double? scale = null)
      => Text(color, key.XL(), value, scale ?? UI.UnitScale);

    protected void Geom(int color, Pline pline)
      => mGeom.Add(Tuple.Create(sColors[color % sColors.Length], pline));

    protected void Blip(int color, Point2 pt)
      => mBlip.Add(Tuple.Create(sColors[color % sColors.Length], pt));

    protected void Redraw() => mVM?.Redraw();

		protected virtual void OnDraw()
		{
			mText.Clear();
			mGeom.Clear();
      mBlip.Clear();

			// While simulating or dragging, the lists stay empty and ShowPanel isn't called, so
			// the floating window keeps whatever it last showed.
			if (FX.Simulating || GLMouse.IsDragging)
				return;

			GenContent();

			ELayer was = Lux.Layer;
			Lux.Layer = ELayer.GeomSnap;
      foreach (var gp in mGeom)
			{
        Lux.Color = gp.Item1;
        Lux.DrawPline(gp.Item2);
        Lux.Draw(EDraw.Line, new Point2[] { gp.Item2.P1, gp.Item2.P2 });
			}
      foreach (var bp in mBlip)
			{
        Lux.Color = bp.Item1;
        // mScale is millimetres per pixel (set in Measure2D.GenContent), so the blip circle stays
        // about 4 pixels across at any zoom.
        Lux.DrawPline(Pline.MakeCircle(bp.Item2, mScale * 4));
			}

      ShowPanel();

      // The cursor is hidden while measuring; Detach sets it back to Arrow.
      LuxPanel.It.Surface.Cursor = UI.EmptyCursor;
			Lux.Layer = was;
		}

    protected void ShowPanel()
		{
      // show stays false when there are no text entries, and the window is then hidden.
      bool show = false;
      StackPanel wpfPanel = new () { Orientation = Orientation.Horizontal, Margin = new (4) };
      StackPanel wpfCol1 = new () { Margin = Geo.Thk(0, 0, 4, 0) },
                 wpfCol2 = new ();

      wpfPanel.Add(wpfCol1)
              .Add(wpfCol2);

      foreach (var tup in mText)
			{
        TextBlock tb = new () { Text = tup.Item2, TextAlignment = TextAlignment.Right };
        tb.SetFont(Theme.EFont.Tiny); tb.FontWeight = FontWeights.Bold;
        wpfCol1.Add(tb);
        tb = new () { Text = tup.Item3, Foreground = tup.Item1.ToBrush() };
        tb.SetFont(Theme.EFont.Tiny);
        wpfCol2.Add(tb);
        show = true;
			}																		

      // Measuring against a very large size gives the panel's natural size, which is needed to
      // clamp the window before it is laid out.
      wpfPanel.Measure(new Size(99999, 99999));
      Size psize = wpfPanel.DesiredSize;
      Point pos = BA.GetMousePos();

			if (mPanel == null)
			{
        mPanel = new () { WindowStyle = WindowStyle.None,
                          AllowsTransparency = true,
                          Background = FBrush.TranslucentBgrd,
                          SizeToContent = SizeToContent.WidthAndHeight,
                          Owner = BA.MainWin, ShowActivated = false,
                          IsEnabled = false, ShowInTaskbar = false, Focusable = false,
                          Visibility = Visibility.Visible, IsHitTestVisible = false
									};
			}
      mPanel.Content = wpfPanel;
      if (Experimental.WindowMode)
      {
        // The window sits 10 units right of the mouse with its bottom 10 units above it, clamped
        // inside the main window. For example, with the mouse 500 in from the left edge, a
        // 200-wide panel and a 600-wide window, 510 is clamped to 400.
        mPanel.Left = (pos.X - BA.MainWin.Left + 10).Clamp(0, BA.MainWin.ActualWidth - psize.Width)
                          + BA.MainWin.Left;
        mPanel.Top = (pos.Y - BA.MainWin.Top - psize.Height - 10).Clamp(0, BA.MainWin.ActualHeight - psize.Height)
                        + BA.MainWin.Top;
			}
      else
      {
        // In the other mode the offsets are taken from RCMain's corner instead of the main
        // window's Left and Top, but the clamp still uses the main window's size.
        mPanel.Left = (pos.X - BA.RCMain.XMin + 10).Clamp(0, BA.MainWin.ActualWidth - psize.Width)
                          + BA.RCMain.XMin;
        mPanel.Top = (pos.Y - BA.RCMain.YMin - psize.Height - 10).Clamp(0, BA.MainWin.ActualHeight - psize.Height)
                        + BA.RCMain.YMin;
      }
      mPanel.Visibility = show ? Visibility.Visible : Visibility.Hidden;
		}
	}

	internal class Measure2D : Measurer
	{
		readonly DwgSnap				mSnapper;
		/// <summary>
		/// Latest snap results, refreshed on every mouse move or click.
		/// </summary>
		Segment?								mSeg;
		Entity2									mEnt;
    ESnap	  							mSnap;

    /// <summary>
    /// Stays Nil until the first mouse event; GenContent shows nothing before then.
    /// </summary>
    Point2									mPt = Point2.Nil;

    /// <summary>
    /// A snapshot of the snap taken at the last left click; it serves as the reference for relative
    /// readouts.
    /// </summary>
    Segment?    						mRefSeg;
    Point2									mRefPt;
    ESnap   								mRefSnap;


    public Measure2D(Drawing2 dwg):
      this(new CompositeDrawing(dwg)) { }

    public Measure2D(CompositeDrawing cDwg)
		{
			mSnapper = new DwgSnap(cDwg);
      // Picking stays disabled while measuring. Detach re-enables it only once no measurer is
      // still running.
      Lux.DisablePick = true;
		}

    /// <summary>
    /// Returns true only for a straight segment that is neither vertical nor horizontal within EQ
    /// tolerance. A missing segment or an arc gives false.
    /// </summary>
    static bool IsTilted(Segment? pseg)
		{
			if (!pseg.HasValue)
				return false;

			Segment	seg = pseg.Value;
			if (seg.IsCurved)
				return false;

			if (seg.A.X.EQ(seg.B.X))
				return false;
			if (seg.A.Y.EQ(seg.B.Y))
				return false;

			return true;
		}

    void GenAbsoluteText()
		{
			// no snapped segment --> absolute position text mode
      switch (mEnt)
			{
				case E2Pline EPL:
					Pline	pline = EPL.Pline;
					if (pline.IsCircle)
					{
            // For a circle only the centre and the diameter (Radius * 2) are listed. Perimeter,
            // area and segment data apply to other plines.
            Text(0, 471, pline[0].Center);
            Text(0, 472, pline[0].Radius * 2);
					}
					else
					{
						Text(0, EGTag.Perimeter, pline.Perimeter);
						if (pline.IsClosed)
              Text(0, EGTag.Area, pline.Area, UI.UnitScale * UI.UnitScale);

            if (mSeg.HasValue)
						{
							Segment seg = mSeg.Value;
							Text(1, 473, seg.A);
              Blip(1, seg.A);
              Text(2, 474, seg.B);
              Blip(2, seg.B);
							Text(0, EGTag.Length, seg.A.DistTo(seg.B));
							// Arcs show their radius and their span in degrees. Straight segments
							// that are neither vertical nor horizontal get an angle readout with a
							// drawn protractor.
							if (seg.IsCurved)
							{
								Text(0, 426, seg.Radius);
                Text(0, 475, seg.AngularSpan.R2D(), 1);
							}
              else if (!seg.A.X.EQ(seg.B.X) && !seg.A.Y.EQ(seg.B.Y))
							{
								double	angle = seg.A.AngleTo(seg.B);
                double	size = 40 * mScale;
                Text(3, 476, angle.R2D(), 1);
								Point2	p1 = seg.A,
												p2 = p1.RadialMove(size * 1.25, 0);
                Geom(3, Pline.MakeLine(p1, p2));
                p1 = seg.A.RadialMove(size, 0);
								p2 = seg.A.RadialMove(size, angle);
								Point2	pm = seg.A.RadialMove(size, angle / 2);
                Geom(3, Pline.MakeArc(p1, pm, p2));
							}
						}
					}
					break;

				case E2Bendline EBL:
				{
					if (EBL.Kind != E2Bendline.EKind.Bend)
            Text(0, 477, EBL.Kind.XL());

          Text(0, EGTag.Angle, EBL.InteriorAngle.R2D(), 1);
					Text(0, EGTag.Radius, EBL.Radius);
          var p1 = EBL.Pts[0];
          var p2 = EBL.Pts[^1];
          double len = p1.DistTo(p2);
          Text(0, EBL.Pts.Length == 2 ? EGTag.Length : EGTag.NTriPlines, len);
          // hw is half the flat width. The two lines run parallel to the bend line, offset by +hw
          // and −hw along angle + PI2.
          double hw = EBL.FlatWidth / 2;
          Text(3, 478, hw * 2d);
          double angle = p1.AngleTo(p2) + PI2;
          Geom(3, Pline.MakeLine(p1.RadialMove(hw, angle), p2.RadialMove(hw, angle)));
          Geom(3, Pline.MakeLine(p1.RadialMove(-hw, angle), p2.RadialMove(-hw, angle)));

          Text(0, EGTag.BendDeduction, EBL.Deduction, 1);
          Text(0, EGTag.KFactor, EBL.KFactor.ToS(4), 1);

          // we try to find where snap ~ ideally it would a surface snap, but currently
          // we do not recored where along each line the user clicked (only mPt)
          Point2 blSnap = mPt.SnapToLine(p1, p2);
          angle = p1.AngleTo(p2);
          // A flange size of 99999 or more is skipped. The top size is drawn on the +PI2 side in
          // colour 1 and the bottom size on the −PI2 side in colour 2, each labelled with its
          // matching tL or bL value.
          EBL.GetFlangeSizes(blSnap, out double tH, out double bH, out double tL, out double bL);
          if (tH < 99999d)
					{
            Point2 ppt = blSnap.RadialMove(tH, angle + PI2);
            Geom(1, Pline.MakeLine(blSnap, ppt));
            Text(1, 479, tL);
          }
          if (bH < 99999d)
          {
            Point2 ppt = blSnap.RadialMove(bH, angle - PI2);
            Geom(2, Pline.MakeLine(blSnap, ppt));
            Text(2, 479, bL);
          }
          break;
				}
      }
		}


    void GenRelativeText ()
		{
			// snapped line exists and snap is at point --> distance from point to snapped point & line
			if (mRefSeg.HasValue && mRefSnap == ESnap.On)
			{
				Segment bseg = mRefSeg.Value;
        bool	done = false;
				// two tilted lines?
				// measure from intersection point, drawing a million arcs
        if (mSnap == ESnap.On && (IsTilted(mSeg) || IsTilted(bseg)))
				{
					if (mSeg.HasValue)
					{
						Segment	aseg = mSeg.Value;
						Point2[] ppts = aseg.GetIntersections(bseg, true, true, true);
						if (ppts != null)
						{
							Point2	pInt = ppts[0];
							// angB is raised in TAU steps until it is at least angA, and angA
							// gains TAU when angB then leads by more than PI, so the arc covers
							// the smaller angle. For example, angA = 0.1 and angB = −3 give angB =
							// 3.283, then angA = 6.383, a span of 3.1.
							double	angA = pInt.AngleTo(bseg.A);
							double  angB = pInt.AngleTo(aseg.A);
							for (; angB < angA; angB += TAU) { }
							if (angB > angA + PI)
								angA += TAU;
							Text(1, EGTag.Angle, Abs(angB - angA).R2D(), 1);
							double	angM = (angA + angB) / 2;
							// The arc radius is the cursor's distance from the intersection, so
							// the arc passes through the cursor.
							double	rad = mPt.DistTo(pInt);
							Geom(1, Pline.MakeArc(pInt.RadialMove(rad, angA), pInt.RadialMove(rad, angM), pInt.RadialMove(rad, angB)));
							done = true;
							// find closest points
							Point2	pt1 = Point2.Zero, pt2 = Point2.Zero;
							double	distMin = double.MaxValue;
              // Checks all four endpoint pairs: bit 0 of i chooses aseg's end and bit 1 chooses
              // bseg's end. The gap is shown only when the closest pair is more than 0.001 apart.
              for (int i = 0; i < 4; i++)
							{
								Point2	pp1 = (i & 1) == 0 ? aseg.A : aseg.B,
												pp2 = (i & 2) == 0 ? bseg.A : bseg.B;
								double	dd = pp1.DistTo(pp2);
                if (dd < distMin)
								{
									distMin = dd; pt1 = pp1; pt2 = pp2;
								}
							}
              if (pt1.DistTo(pt2) > 0.001)
              {
                Text(2, 480, pt1.DistTo(pt2));
                Geom(2, Pline.MakeLine(pt1, pt2));
              }
						}
					}
				}
				// else two line start/end or (one end, one not) or one tilted one not
				if (!done)
        {
          // The cursor is projected onto the reference segment, using its circle for arcs, and
          // that distance is shown.
          Point2 bpt = bseg.IsCurved ? mPt.SnapToCircle(bseg.Center, bseg.Radius) : mPt.SnapToLine(bseg.A, bseg.B);
          Text(1, 481, bpt.DistTo(mPt));
					Geom(1, Pline.MakeLine(bpt, mPt));
				}
			}
			// no snap but has ref --> ref to pointer
			else if (mRefSnap != ESnap.On)
			{
        Point2 apt = mRefPt;
        Text(1, 482, apt.DistTo(mPt));
        Geom(1, Pline.MakeLine(apt, mPt));
        // maybe its horiz or vert
        if (!apt.X.EQ(mPt.X) && !apt.Y.EQ(mPt.Y))
				{
          Text(2, 483, (mPt - apt));
          // adea: lets draw an l contour
          Point2	pt = Geo.P2(mPt.X, apt.Y);
          Geom(2, new Pline(new Point2[] { apt, pt, mPt }));
					double	angle = apt.AngleTo(mPt);
          double	size = 40 * mScale;
          Text(3, 476, angle.R2D(), 1);
          Point2	p1 = apt;
					Point2	p2 = p1.RadialMove(size * 1.25, 0);
          Geom(3, Pline.MakeLine(p1, p2));
          p1 = apt.RadialMove(size, 0);
					p2 = apt.RadialMove(size, angle);
					Point2	pm = apt.RadialMove(size, angle / 2);
          Geom(3, Pline.MakeArc(p1, pm, p2));
				}
			}
    }

    public override void Detach()
    {
      base.Detach();
      // Running is read after base.Detach has decremented the count, so only the last measurer to
      // detach re-enables picking.
      if (!Running)
        Lux.DisablePick = false;
    }

		//--------------------------------------------------------------------------
		protected override void GenContent()
		{
			// has button/mouse been at least pressed once so far?
			if (!mPt.IsNil)
			{
        // mScale is millimetres per pixel, so the fixed sizes used for drawing stay constant on
        // screen.
        mScale = 1 / Lux.UIScene.PixelsPerMM;

        Text(0, EGTag.Position, (mPt * UI.UnitScale).ToS(3));

        // Absolute mode applies while no reference is held. That is also the case after a click
        // that snapped to nothing and stored no segment.
        if (mRefSnap == ESnap.Nil && !mRefSeg.HasValue)
          GenAbsoluteText();
        else
          GenRelativeText();
      }

		}

		protected override void OnMouse(EMouse evt)
		{
			if (GLMouse.IsDragging)
				return;

			mPt = mSnapper.Compute(GLMouse.Pos2D);
			mSeg = mSnapper.Segment;
			mEnt = mSnapper.Entity;
			mSnap = mSnapper.Snap;

			// A left click makes the current snap the reference. The snapper receives the
			// reference point only for snap kinds other than On and Nil; otherwise its reference
			// point is cleared.
			if (evt == EMouse.LDown)
			{
				mRefSeg = mSeg;
        mRefSnap = mSnap;
        mRefPt = mPt;

        if (mRefSnap == ESnap.On || mRefSnap == ESnap.Nil)
        {
          mSnapper.RefPoint = Point2.Nil;
        }
        else
          mSnapper.RefPoint = mRefPt;

      }
			Redraw();
		}

		protected override void OnDraw()
		{
      base.OnDraw();

      // The reference is drawn on the snapper layer: the whole segment for an On snap, otherwise a
      // circle of about 8 pixels at the reference point.
      if (mRefSeg.HasValue)
			{
        ELayer was = Lux.Layer;
				Lux.Layer = ELayer.Snapper;
        if (mRefSnap == ESnap.On)
          Lux.DrawPline(mRefSeg.Value.ToPline());
        else
          Lux.DrawPline(Pline.MakeCircle(mRefPt, 8 * mScale));

        Lux.Layer = was;
      }
    	mSnapper.Draw(true);
    }
	}
}
