/*
 * Draws the annotations for one selected profile segment and exposes its editable values to the
 * property panel. The constructor caches the segment, its neighbours and the owning profile.
 * OnDraw labels every non-standard corner radius and angle, then every segment length, and last
 * redraws the selected segment's length on a higher layer with dimension lines from
 * DrawDimensions. GetUI binds text boxes and choices by property name to the private properties,
 * whose setters change the segment and redraw both the profile and this glob. Clicks, navigation
 * and the add/delete buttons never change this glob; they change the selection by creating a new
 * PrSegProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   [Glob(Draw = true, RedrawOnZoom = true)] class PrSegProxyGlob : Glob
   {
      public PrSegProxyGlob(PrSegProxy seg) : base(seg)
      {
         // mPSeg or mNSeg may be null; GetUI checks them to offer angle and radius controls only
         // where a neighbour exists, and add/delete buttons only where one is missing.
         mSegNo = seg.NSeg;
         mEProfile = seg.EProfile;
         mProfile = mEProfile.Profile;
         mSeg = mProfile.Segments[mSegNo];
         mPSeg = mSeg.Prev;
         mNSeg = mSeg.Next;
      }

      /// <summary>
      /// These sizes are screen pixels and are divided by PixelsPerMM wherever they become model
      /// lengths.
      /// </summary>
      const int ArrowSize = 8; // pixels
      const int TextSize = 16; // pixels
      const int D90 = 90, D180 = 180;
      /// <summary>
      /// Limits of the angle text boxes, in radians; MaxAngle also serves as a half-turn offset in
      /// OnDraw.
      /// </summary>
      const double MaxAngle = Math.PI, MinAngle = -Math.PI;

      /// <summary>
      /// Built on first use by DimStyles.
      /// </summary>
      IList<string> mDimStyles;
      readonly int mSegNo;
      readonly PrSeg mSeg;
      readonly PrSeg mPSeg;
      readonly PrSeg mNSeg;
      readonly E2Profile mEProfile;
      readonly Profile mProfile;
      /// <summary>
      /// Scratch lists passed to GetDimPoint for the start and end sides; DrawDimensions draws
      /// whatever points they then hold as dashed lines.
      /// </summary>
      readonly List<Point2> mPtsDimAux1 = new List<Point2>();
      readonly List<Point2> mPtsDimAux2 = new List<Point2>();

      public override void OnDraw()
      {
         // Pixel sizes are divided by this so annotations keep a constant screen size at any zoom,
         // which is why the glob redraws on zoom.
         double ppm = Lux.UIScene.PixelsPerMM;
         Lux.Layer = ELayer.Annotation;
         int ns = mProfile.Count;
         int nseg = mSegNo;
         var thk = mSeg.Owner.Thickness;
         bool uea = FX.Env.UseExteriorAngle;

         // Corner i joins segment i to segment i + 1, so only ns - 1 corners exist.
         for (int i = 0; i < ns - 1; i++) // Draw non-std angles and radii
         {
            PrSeg s = mProfile.Segments[i];
            double a0 = s.Slope.D2R(), ang = s.IntAngle.D2R();

            if (s.NonStdRadius) // Non-standard corner radius
            {
               // a1 and a2 are the arc's end directions from its centre; a full turn is added or
               // subtracted so the sweep runs with the bend and their mean a3 is the arc's middle.
               // E.g. with a negative Angle, a1 = 170° and a2 = -170° become 170° and 190°, giving
               // 180° rather than 0°.
               double a1 = s.Cen.AngleTo(s.B), a2 = s.Cen.AngleTo(s.Next.A);
               if (s.Angle < 0) { if (a2 < a1) a2 += Math.Tau; }
               else { if (a2 > a1) a2 -= Math.Tau; }
               double a3 = (a1 + a2) / 2;
               // For a hem the label goes to the opposite side of the centre.
               if (s.Hem) a3 += MaxAngle;
               var pt = s.Cen.RadialMove(s.Radius, a3);
               double eh = 30 / ppm;
               // The leader is turned back through the centre unless an interior angle label also
               // sits at this corner; then it stays outward and is lengthened by the thickness to
               // clear that label.
               if (!s.NonStdAngle | uea) a3 += MaxAngle;
               else eh += thk;
               var pt1 = pt.RadialMove(eh, a3);
               Lux.DrawArrow(Pline.MakeLine(pt1, pt), ArrowSize / ppm);
               Lux.DrawBillboardText("R" + s.Radius.ToS(UI.UnitScale, FX.Env.UIDecimals), pt1.ToPoint3(), TextSize);
            }

            if (s.NonStdAngle) // Non-standard angle: also draw angle text
            {
               double sign = s.Angle > 0 ? 1 : -1;

               if (uea) // Simple exterior angle
               {
                  // Bin and the next segment's Ain are moved half the thickness perpendicular to
                  // their slopes, on the side chosen by sign.
                  var bin = s.Bin.RadialMove(thk / 2, a0 - sign * Math.PI / 2);
                  var dobin = s.OCP;
                  var din1 = s.Next.Ain.RadialMove(thk / 2, s.Next.Slope.D2R() - sign * Math.PI / 2);
                  double eh = dobin.DistTo(din1);
                  // The arc radius is at least a quarter of the shorter adjoining segment, capped
                  // at 100 px; if the natural radius is smaller, din1 is pushed along the next
                  // segment to match. E.g. lengths 40 and 80 at 2 px/mm give min(10, 50) = 10.
                  double minEh = Math.Min(Math.Min(s.Length, s.Next.Length) / 4, 100 / ppm);
                  if (eh < minEh)
                  {
                     din1 = din1.RadialMove(minEh - eh, s.Next.Slope.D2R());
                     eh = minEh;
                  }
                  var pt1 = dobin.RadialMove(eh, a0);
                  eh += ArrowSize / ppm;
                  // The extension line runs from bin through dobin and past the arc by one arrow
                  // length.
                  Lux.DrawPline(Pline.MakeLine(bin, bin.RadialMove(eh + dobin.DistTo(bin), a0)));
                  Lux.DrawPline(Pline.MakeArc(pt1, dobin, din1, s.Angle > 0));
                  // Past 90° the line from the vertex to the arc end is drawn too.
                  if (Math.Abs(s.Angle) > D90) Lux.DrawPline(Pline.MakeLine(dobin, din1));
                  var ptx = dobin.RadialMove(eh, a0 + s.Angle.D2R() / 2);
                  string tx1 = Math.Abs(s.Angle).ToS(2);
                  Lux.DrawBillboardText(tx1 + "\u0080", ptx.ToPoint3(), TextSize);
               }
               else // Interior angle
               {
                  var pt = s.ICP;
                  // A quarter of the shorter segment capped at 25 px, but never less than the
                  // distance from ICP to Bin.
                  double eh = Math.Min(Math.Min(s.Length, s.Next.Length) / 4, 25 / ppm);
                  eh = Math.Max(eh, s.ICP.DistTo(s.Bin));
                  // b0 points back along this segment from ICP; the arc sweeps ang from there and
                  // the text sits at its middle, a1.
                  double b0 = a0 + MaxAngle, a1 = b0 - (ang / 2);
                  Lux.DrawPline(Pline.MakeArc(pt.RadialMove(eh, b0), pt, pt.RadialMove(eh, b0 - ang), s.Angle < 0));
                  var ptx = pt.RadialMove(eh, a1);

                  // The label shows 180 minus the stored angle; a stored 30 reads 150.
                  string tx1 = (D180 - Math.Abs(s.Angle)).ToS(2);
                  Lux.DrawBillboardText(tx1 + "\u0080", ptx.ToPoint3(), TextSize);
               }
            }
         }

         // The selected segment's label is held here and drawn after the loop.
         var ptl = Point2.Zero;
         string tx = "";
         for (int i = 0; i < ns; i++)
         {
            PrSeg s = mProfile.Segments[i];
            string tx0 = (s.Length + s.DimStyleCorrection).ToS(UI.UnitScale, FX.Env.UIDecimals);
            double a0 = s.Slope.D2R();
            // Offset is half the text width in pixels, or 8 px when the segment is within 45° of
            // horizontal (|cos| > 0.707); it is then converted to mm, the thickness added, halved,
            // and 5 px added. E.g. 4 characters on a vertical segment, ppm 2, thk 1: (16 + 1) / 2
            // + 2.5 = 11.
            double eh = tx0.Length * TextSize / 2;
            if (Math.Abs(Math.Cos(a0)) > .707) eh = 8;
            eh = ((eh / ppm) + thk) / 2 + 5 / ppm;
            // b0 allows the +90° side, b1 the -90° side; each adjoining bend with a positive angle
            // rules out b0 and any other bend rules out b1, so the label goes to the open side.
            bool b0 = true, b1 = true;
            if (i > 0) { PrSeg ps = s.Prev; if (ps.Angle > 0) b0 = false; else b1 = false; }
            if (i < ns - 1) { if (s.Angle > 0) b0 = false; else b1 = false; }
            // If both sides are still open or both ruled out, the choice falls to where radius and
            // angle labels are drawn at the adjoining corners.
            if (b0 == b1) // Try some more
            {
               if (uea) // Simple exterior angle
               {
                  if (i > 0)
                  {
                     PrSeg ps = s.Prev;
                     if (ps.NonStdRadius) { if (ps.Angle > 0) b0 = false; else b1 = false; }
                     if (ps.NonStdAngle) { if (ps.Angle > 0) b1 = false; else b0 = false; }
                  }
                  if (i < ns - 1)
                  {
                     if (s.NonStdRadius) { if (s.Angle > 0) b0 = false; else b1 = false; }
                     if (s.NonStdAngle) { if (s.Angle > 0) b1 = false; else b0 = false; }
                  }
                  // If this still ties, a non-standard angle at the previous corner reopens a
                  // side.
                  if (b0 == b1 && i > 0) // Check the non-standard angle
                  {
                     PrSeg ps = s.Prev;
                     if (ps.NonStdAngle) { if (ps.Angle > 0) b0 = true; else b1 = true; }
                  }
               }
               else // Interior angle
               {
                  if (i > 0)
                  {
                     PrSeg ps = s.Prev; bool adj = ps.NonStdAngle;
                     if (ps.NonStdRadius && !adj) { if (ps.Angle > 0) b0 = false; else b1 = false; }
                     if (adj) { if (ps.Angle > 0) b0 = false; else b1 = false; }
                  }
                  if (i < ns - 1)
                  {
                     bool adj = s.NonStdAngle;
                     if (s.NonStdRadius) { if (s.Angle > 0) b0 = false; else b1 = false; }
                     if (adj) { if (s.Angle > 0) b0 = false; else b1 = false; }
                  }
               }
            }
            // Any tie left puts the label on the -90° side.
            if (b0 == b1) b0 = false; // Just in case

            var mdp = s.Ain.Midpoint(s.Bin);
            a0 += Math.PI / 2 * (b0 ? 1 : -1);
            var pt = mdp.RadialMove(eh, a0);
            // The selected segment is skipped here so its label can be drawn on the upper layer.
            if (i == nseg) { ptl = pt; tx = tx0; }
            else Lux.DrawBillboardText(tx0, pt.ToPoint3(), TextSize);
         }
         // Highlight selected
         Lux.Layer = ELayer.Approach;
         // Drawing it last on the Approach layer makes the selected length stand out.
         Lux.DrawBillboardText(tx, ptl.ToPoint3(), TextSize);
         DrawDimensions(ptl);
      }

      /// <summary>
      /// The dimension points and label are rotated by minus the slope so the segment runs along X.
      /// The dimension line is put at the label's Y between the points' X values, extension lines
      /// overshoot it by one arrow length, and everything is rotated back.
      /// </summary>
      private void DrawDimensions(Point2 ptText)
      {
         double ppm = Lux.UIScene.PixelsPerMM;
         double eh = ArrowSize / ppm;
         double a0 = mSeg.Slope.D2R();
         double sinv = Math.Sin(-a0), cosv = Math.Cos(-a0);

         var pc1 = mSeg.GetDimPoint(true, mPtsDimAux1);
         var pc2 = mSeg.GetDimPoint(false, mPtsDimAux2);

         var pca = pc1.Rotate(sinv, cosv);
         var pcb = pc2.Rotate(sinv, cosv);
         var pt = ptText.Rotate(sinv, cosv);
         var pta = Geo.P2(pca.X, pt.Y);
         var ptb = Geo.P2(pcb.X, pt.Y);
         // The sign makes the overshoot point from the dimension point toward the line; if both
         // share a Y, the sign is 0 and there is no overshoot.
         var ptae = Geo.P2(pca.X, pta.Y + eh * Math.Sign(pta.Y - pca.Y));
         var ptbe = Geo.P2(pcb.X, ptb.Y + eh * Math.Sign(ptb.Y - pcb.Y));

         sinv = Math.Sin(a0); cosv = Math.Cos(a0);

         var pa = pta.Rotate(sinv, cosv);
         var pb = ptb.Rotate(sinv, cosv);
         // The line is drawn as two halves from its middle: a plain half ending in a point at pa
         // and an arrow half toward pb.
         var pm = pa.Midpoint(pb);
         Lux.DrawPline(Pline.MakeLine(pm, pa));
         Lux.Draw(EDraw.Point, new[] { pa });
         Lux.DrawArrow(Pline.MakeLine(pm, pb), ArrowSize / ppm);

         var lns = new List<Point2>();
         lns.AddM(pc1, ptae.Rotate(sinv, cosv), pc2, ptbe.Rotate(sinv, cosv));

         // Each auxiliary list is drawn as consecutive point pairs, so n points give n - 1 dashes.
         for (int i = 1; i < mPtsDimAux1.Count; i++) lns.AddM(mPtsDimAux1[i - 1], mPtsDimAux1[i]);
         for (int i = 1; i < mPtsDimAux2.Count; i++) lns.AddM(mPtsDimAux2[i - 1], mPtsDimAux2[i]);

         Lux.Draw(EDraw.DashedLines, lns);
      }

      /// <summary>
      /// The box shows the length with DimStyleCorrection added and stores it without; e.g. with a
      /// correction of 2, typing 100 stores 98.
      /// </summary>
      private double Length { get { return mSeg.Length + mSeg.DimStyleCorrection; } set { mSeg.Length = value - mSeg.DimStyleCorrection; InvalidateVisual(); } }
      /// <summary>
      /// Start values edit the previous segment, whose Angle and Radius describe the corner before
      /// this segment.
      /// </summary>
      private double StartAngle { get { return mPSeg.Angle.D2R(); } set { mPSeg.Angle = value.R2D(); InvalidateVisual(); } }
      private double StartInteriorAngle // Angle relative to the extension of mPSeg
      {
         get { return mPSeg.IntAngle.D2R(); }
         // E.g. a typed interior angle of -60° stores Angle = -120.
         set { double v = Math.Abs(value.R2D()); mPSeg.Angle = (D180 - v) * Geo.Sign(value); InvalidateVisual(); }
      }

      private double EndAngle { get { return mSeg.Angle.D2R(); } set { mSeg.Angle = value.R2D(); InvalidateVisual(); } }
      private double EndInteriorAngle // Angle relative to the extension of mSeg
      {
         get { return mSeg.IntAngle.D2R(); }
         set { double v = Math.Abs(value.R2D()); mSeg.Angle = (D180 - v) * Geo.Sign(value); InvalidateVisual(); }
      }

      /// <summary>
      /// A radius equal to the profile's default shows as NaN, which the text box accepts.
      /// </summary>
      private double StartRadius { get { return mPSeg.Radius.EQ(mProfile.Radius) ? double.NaN : mPSeg.Radius; } set { mPSeg.Radius = value; InvalidateVisual(); } }
      private double EndRadius { get { return mSeg.Radius.EQ(mProfile.Radius) ? double.NaN : mSeg.Radius; } set { mSeg.Radius = value; InvalidateVisual(); } }

      /// <summary>
      /// DimStyle packs two digits: tens for the start, units for the end. From 23, setting
      /// StartDimStyle to 5 gives 53.
      /// </summary>
      private int StartDimStyle { get { return mSeg.DimStyle / 10; } set { var ds = mSeg.DimStyle % 10; mSeg.DimStyle = value * 10 + ds; Redraw(); Refresh(); } }
      private int EndDimStyle { get { return mSeg.DimStyle % 10; } set { var ds = mSeg.DimStyle / 10; mSeg.DimStyle = ds * 10 + value; Redraw(); Refresh(); } }
      /// <summary>
      /// Every EDimStyle value except OC, passed through XL.
      /// </summary>
      private IList<string> DimStyles { get { return mDimStyles ?? (mDimStyles = Enum.GetValues(typeof(PrSeg.EDimStyle)).Cast<PrSeg.EDimStyle>().Where(a => a != PrSeg.EDimStyle.OC).Select(a => a.XL()).ToList()); } }

      public override void GetUI(List<GElement> set)
      {
         // Bound by property name; range 1 to 9999, step 1.
         set.Add(new GTextBox(EGTag.Length, this, "Length", 1, 9999, 1));

         bool uea = FX.Env.UseExteriorAngle;
         if (mPSeg != null)
         {
            // Which property is bound depends on the exterior-angle setting; the limits are in
            // radians.
            set.Add(new GTextBox(EGTag.StartAngle, this, uea ? "StartAngle" : "StartInteriorAngle", MinAngle, MaxAngle, 1) { ToolTip = 393 });
            set.Add(new GTextBox(EGTag.StartRadius, this, "StartRadius", 0.01, 1000, 0.1) { NanOK = true, ToolTip = 395 });
         }

         if (mNSeg != null)
         {
            set.Add(new GTextBox(EGTag.EndAngle, this, uea ? "EndAngle" : "EndInteriorAngle", MinAngle, MaxAngle, 1) { ToolTip = 394 });
            set.Add(new GTextBox(EGTag.EndRadius, this, "EndRadius", 0.01, 1000, 0.1) { NanOK = true, ToolTip = 396 });
         }

         if (mPSeg == null)
         {
            set.Add(new GButton(EGTag.AddBefore, () => InsertAndSelectSeg(true)) { ToolTip = 389 });
            // Delete is offered only if removing a segment leaves at least one.
            if (mProfile.Count > 1) set.Add(new GButton(EGTag.Delete, () => DeleteSegAt(true)));
         }
         if (mNSeg == null)
         {
            set.Add(new GButton(EGTag.AddAfter, () => InsertAndSelectSeg(false)) { ToolTip = 390 });
            if (mProfile.Count > 1) set.Add(new GButton(EGTag.Delete, () => DeleteSegAt(false)));
         }

         set.Add(new GExpander(EGTag.Dimension));
         if (mPSeg != null) set.Add(new GChoices(EGTag.StartType, this, "StartDimStyle", "DimStyles") { WideCombo = true, ToolTip = 391 });
         if (mNSeg != null) set.Add(new GChoices(EGTag.EndType, this, "EndDimStyle", "DimStyles") { WideCombo = true, ToolTip = 392 });
         set.Add(new GEndExpander(EGTag.Dimension));

         set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.ToProfile, mEProfile) { ToolTip = 389 });
         set.Add(new GNavigate(GNavigate.EDir.Prev, EGTag.PrevPrSeg, () => SelectSeg(-1)) { ToolTip = 387 });
         set.Add(new GNavigate(GNavigate.EDir.Next, EGTag.NextPrSeg, () => SelectSeg(1)) { ToolTip = 388 });
      }

      /// <summary>
      /// Left clicks are listened for only while the glob is attached.
      /// </summary>
      protected override void OnAttach() { GLMouse.Register(OnMouseClick, EMouse.LeftClick); }
      protected override void OnDetach() { GLMouse.Unregister(OnMouseClick); }
      private void DeleteSegAt(bool start)
      {
         int ns = start ? 0 : mProfile.Count - 1;
         mProfile.RemoveSegAt(ns);
         // Count has already shrunk, so the new last index is read after removal.
         BHub.Selection = new PrSegProxy(mEProfile, start ? 0 : mProfile.Count - 1);
         mEProfile.Redraw();
      }

      private void InsertAndSelectSeg(bool start)
      {
         // Inserting at Count appends after the last segment.
         int ns = start ? 0 : mProfile.Count;
         mProfile.InsertSeg(ns, new PrSeg(mProfile, 100));
         BHub.Selection = new PrSegProxy(mEProfile, ns);
         mEProfile.Redraw();
      }

      /// <summary>
      /// Redraws both the profile geometry and these annotations.
      /// </summary>
      private void InvalidateVisual() { mEProfile.Redraw(); Redraw(); }

      private void OnMouseClick(EMouse evt)
      {
         // Selects the segment nearest the cursor and marks the click handled.
         int ns = mProfile.GetClosestSeg(GLMouse.Pos2D);
         BHub.Selection = new PrSegProxy(mEProfile, ns);
         GLMouse.Handled = true;
      }

      private void SelectSeg(int dir)
      {
         int numSegs = mProfile.Count;
         // Wraps around: at segment 0 of 4, going back selects 3.
         BHub.Selection = new PrSegProxy(mEProfile, (mSegNo + dir + numSegs) % numSegs);
      }
   }
}
