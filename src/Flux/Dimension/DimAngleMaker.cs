/*
 * Builds an angular dimension either from three picked points (centre, then one point on each arm)
 * or from two straight segments whose line intersection becomes the centre. OnMouse captures the
 * segments in phases 0 and 1, discarding curved ones, and advances the phase early when Ctrl asks
 * for default placement. MakeDim, working only in phase 3, computes the arm points, extension
 * origins and text point. Shift gives the reflex angle by adding π to the bisector. miCompleted is
 * true only while base.Completed runs; ResetWidget clears it and the other state afterwards.
 */
namespace Flux;

class DimAngleMaker : DimensionMaker
{
   bool miCompleted, miDefault, miReflex;
   Segment? mS1, mS2;

   public DimAngleMaker(Drawing2 dwg) : base(dwg, EMode.DAngle, 4, 3561, 3565) { }
   protected override void Completed()
   {
      this.miCompleted = true;
      base.Completed();
      this.ResetWidget();
   }

   protected override void DrawMore()
   {
      base.DrawMore();

      if (this.mS1 != null)
      {
         Lux.DrawPline(this.mS1.Value.ToPline());
      }
      if (this.mS2 != null)
      {
         Lux.DrawPline(this.mS2.Value.ToPline());
      }
   }
   protected override E2Dimension MakeDim(int phase)
   {
      if (phase == 3)
      {
         // linear is true when either segment is missing; then P0 is the centre and P1, P2 lie on
         // the arms.
         var linear = this.mS1 == null || this.mS2 == null;
         var p3 = this.Snapped(GLMouse.Pos2D);
         Point2 pc = default;
         Point2 p1, p2;
         var p4 = Point2.Nil;
         var p5 = Point2.Nil;
         double ang;

         if (linear)
         {
            pc = this.P0;
            p1 = this.P1;
            p2 = this.P2;
            // The bisector is the plain average of the arm angles; e.g. arms at 0 and π/2 give
            // π/4.
            ang = (pc.AngleTo(p1) + pc.AngleTo(p2)) / 2;

            if (this.miDefault)
            {
               p3 = pc.RadialMove(Math.Max(pc.DistTo(p1), pc.DistTo(p2)), ang);
            }
         }
         else
         {
            var s1 = this.mS1.Value;
            var s2 = this.mS2.Value;

            // Parallel segments have no intersection; the widget reports an error, returns to
            // phase 0 and drops the segments.
            if (!Geo.LineXLine(s1.A, s1.B, s2.A, s2.B, ref pc))
            {
               FX.Out(EOut.Error, CodingError.GetMessage(30));
               this.Phase = 0;
               this.ResetWidget();
               return null;
            }

            if (this.miDefault)
            {
               // For each segment, take the endpoint on the half that was clicked (parameter below
               // 0.5 means the A half); the arms run past the farther of these by DimExtend.
               var q0 = s1.GetLie(this.P0) < 0.5 ? s1.A : s1.B;
               var q1 = s2.GetLie(this.P1) < 0.5 ? s2.A : s2.B;
               var ext = Math.Max(pc.DistTo(q0), pc.DistTo(q1)) + this.Dwg.DimSettings.DimExtend;
               var ang1 = pc.AngleTo(q0);
               var ang2 = pc.AngleTo(q1);

               p1 = pc.RadialMove(ext, ang1);
               // p4 and p5 are the segment points closest to the arm ends and serve as extension
               // line origins.
               p4 = s1.GetClosestPoint(p1);
               p2 = pc.RadialMove(ext, ang2);
               p5 = s2.GetClosestPoint(p2);

               ang = (ang1 + ang2) / 2;
               // w0 and w1 are the far endpoints; if only one of them lies between the centre and
               // its near endpoint, the segments point to opposite sides of the centre, so the
               // bisector is turned by π.
               var w0 = q0 == s1.A ? s1.B : s1.A;
               var w1 = q1 == s2.A ? s2.B : s2.A;
               var liesAreTheSame = w0.LieOn(pc, q0).Between(0, 1) == w1.LieOn(pc, q1).Between(0, 1);

               if (!liesAreTheSame)
               {
                  ang += Math.PI;
               }

               p3 = pc.RadialMove(ext, ang);
            }
            else
            {
               // Without Ctrl, the arm radius is the mouse distance from the centre, and each arm
               // point is taken on the side of the centre nearer the mouse.
               var dist = pc.DistTo(p3);

               var s1sl = s1.Slope;
               var s2sl = s2.Slope;

               p1 = new Point2[]
                {
                  pc.RadialMove(dist, s1sl), pc.RadialMove(-dist, s1sl)
                }.MinBy(p => p.DistTo(p3));

               p2 = new Point2[]
                {
                  pc.RadialMove(dist, s2sl), pc.RadialMove(-dist, s2sl)
                }.MinBy(p => p.DistTo(p3));

               var lina = s1.GetLie(p1);
               var linb = s2.GetLie(p2);

               // Extension origins are clamped to the segment ends when an arm point lies beyond
               // its segment (parameter outside 0..1).
               p4 = lina < 0 ? s1.A : lina > 1 ? s1.B : p1;
               p5 = linb < 0 ? s2.A : linb > 1 ? s2.B : p2;

               ang = (pc.AngleTo(p1) + pc.AngleTo(p2)) / 2;
               // An arc through both arm points and the bisector point shows which opening the
               // averaged angle fell in; a major arc means the larger one, so the bisector is
               // turned by π.
               var arc = new Segment(p1, pc.RadialMove(dist, ang), p2);

               if (arc.IsMajorArc)
               {
                  ang += Math.PI;
               }
            }
         }

         // With default placement the text radius equals the longer arm.
         if (this.miDefault)
         {
            p3 = pc.RadialMove(Math.Max(pc.DistTo(p1), pc.DistTo(p2)), ang);
         }

         if (this.miReflex)
         {
            ang += Math.PI;
         }

         // The text point keeps the mouse or default radius but sits on the final bisector.
         var pt = pc.RadialMove(pc.DistTo(p3), ang);
         E2DimAngle dlin;
         
         // The picked-points form passes no separate extension origins.
         if (linear)
         {
            dlin = new E2DimAngle(pc, p1, p2, pt, this.Text, true, this.miCompleted);
         }
         else
         {
            dlin = new E2DimAngle(pc, p1, p2, p4, p5, pt, this.Text, linear, this.miCompleted);
         }

         dlin.SetDwg(this.Dwg);
         return dlin;
      }

      return null;
   }

   protected override void OnMouse(int phase, bool click)
   {
      // Shift is read on every move after the first pick, so the state at the last move decides
      // the reflex choice.
      if (phase > 0)
      {
         this.miReflex = UI.ShiftPressed;
      }

      if (click)
      {
         if (phase == 0)
         {
            // Phase 0 only records the snapped segment; a missing or curved one leaves mS1 null.
            this.mS1 = this.Snap.Segment;

            if (this.mS1 != null)
            {
               if (this.mS1.Value.IsCurved)
               {
                  this.mS1 = null;
               }
            }

            return;
         }
         else if (phase == 1)
         {
            this.mS2 = this.Snap.Segment;

            if (this.mS2 != null)
            {
               if (this.mS2.Value.IsCurved)
               {
                  this.mS2 = null;
               }
            }

            // If the second pick has no straight segment, the first is dropped too, so MakeDim
            // uses the picked-points form.
            if (this.mS2 == null)
            {
               this.mS1 = null;
            }

            // Two segments skip one phase; if Ctrl is also held, the check below skips another and
            // the text is placed by default.
            if (this.mS1 != null && this.mS2 != null)
            {
               ++this.Phase;
               this.miDefault = UI.CtrlPressed;
            }
         }
         else if (phase == 2)
         {
            this.miDefault = UI.CtrlPressed;
         }

         if (this.miDefault)
         {
            ++this.Phase;
         }
      }
   }
   protected internal override void PanelKeyPressed(System.Windows.Input.Key key)
   {
      base.PanelKeyPressed(key);

      if (key == System.Windows.Input.Key.Escape)
      {
         this.ResetWidget();
      }
   }
   #region Private
   /// <summary>
   /// Clears every per-dimension choice; called after completion, on Escape and when the segments
   /// don't intersect.
   /// </summary>
   void ResetWidget()
   {
      this.miCompleted = false;
      this.mS2 = this.mS1 = null;
      this.miDefault = this.miReflex = false;
   }
   #endregion
}
