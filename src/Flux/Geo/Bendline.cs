/*
 * Creates a bend line from two picked or typed points, or with Ctrl from the single straight
 * segment of a one-segment pline, removing that pline when Ctrl finishes in phase 1. DrawMore
 * rebuilds the candidate on each redraw, and Completed adds it, building one first if none exists.
 * New bend lines take the radius and K-factor of the most recent bend line, or the sheet thickness
 * and the material K-factor when there is none. In a boost session the line becomes a prebend
 * signed opposite to the nearest roughly parallel plain bend line, and the IProps command and
 * selection are scheduled afterwards.
 */
using System.Linq;

namespace Flux;

sealed class BendlineMaker : DwgWidget
{
   E2Bendline mBendline;

   public BendlineMaker(Drawing2 dwg) : base(dwg, EMode.Bendline, 2, 2500, 2502)
   {
      this.CtrlClickFinish = true;
      this.TypingShiftsPhase = true;
   }
   protected override void Completed()
   {
      if (this.mBendline == null)
      {
         // Completed reuses the preview from DrawMore; if none exists it is built for the Ctrl
         // segment mode or for the last phase.
         this.mBendline = this.MakeBendline(UI.CtrlPressed ? 0 : this.CPhases - 1);
      }

      if (this.mBendline != null)
      {
         if (FX.BoostSession)
         {
            E2Bendline best = null;
            var dist = 1e10;
            var bp0 = this.mBendline.Pts[0];
            var bp1 = this.mBendline.Pts[1];

            foreach (var bend in this.Dwg.Bendlines)
            {
               if (bend.Kind == E2Bendline.EKind.None)
               {
                  // An absolute cosine of at least 0.8 accepts lines within about 37° of parallel
                  // in either direction.
                  var cs = System.Math.Abs((bp1 - bp0).CosineTo(bend.Pts[0] - bend.Pts[^1]));

                  if (cs >= 0.8)
                  {
                     var bendpt = bend.Pts[0].Midpoint( bend.Pts[^1]);
                     var snappt = bendpt.SnapToLine(bp0, bp1);
                     var lie = snappt.LieOn(bp0, bp1);

                     // Only bends whose midpoint projects onto the new line between its ends
                     // count.
                     if (0 <= lie && lie <= 1)
                     {
                        var d2 = bendpt.DistTo(snappt);
                        if (d2 < dist)
                        {
                           dist = d2;
                           best = bend;
                        }
                     }
                  }
               }
            }

            var sign = 1.0;
            if (best != null)
            {
               // The prebend takes the opposite sign of the nearest bend's angle and defaults to
               // positive with no match; e.g. a bend angle of π/2 gives -π/4, and an angle of 0
               // gives sign 0 and a zero prebend.
               sign = -System.Math.Sign(best.Angle);
            }       

            this.mBendline.Kind = E2Bendline.EKind.Prebend;
            this.mBendline.Angle = 0;
            this.mBendline.PrebendAngle = System.Math.PI / 4 * sign;
         }

         if (this.Phase == 1 && UI.CtrlPressed)
         {
            this.Dwg.Entities.Remove(this.Snap.Entity);
         }

         this.Dwg.Entities.Add(this.mBendline);

         if (FX.BoostSession)
         {
            var bend = this.mBendline;
            // Captured in a local because mBendline is cleared below before the delayed callback
            // runs.
            500.After(() =>
            {
               PartEditor.Current.Agent.HandleCmd(ECmd.IProps, null);
               BHub.Selection = bend;
            });
         }
      }

      this.mBendline = null;
      this.Snap.RefPoint = Point2.Nil;
   }
   protected override void TypedIn(int box, double value)
   {
      switch (box)
      {
         case 0: this.P0 = Geo.P2(value, this.P0.Y); break;
         case 1: this.P0 = Geo.P2(this.P0.X, value); break;
         case 2: this.P1 = Geo.P2(value, this.Arg[3]); break;
         case 3: this.P1 = Geo.P2(this.Arg[2], value); break;
      }
   }
   protected override void OnMouse(int phase, bool click)
   {
      if (phase == 0)
      {
         this.Set(0, this.P0, click);
      }
      else
      {
         this.Set(2, this.P1, click);
      }
   }
   #region Private
   E2Bendline MakeBendline(int phase)
   {
      E2Bendline GetBendLine(IEnumerable<Point2> pts)
      {
         var prevBendline = this.Dwg.Bendlines.LastOrDefault();
         var thk = this.Dwg.Owner.Thickness;
         var mtl = this.Dwg.Owner.Info.Material;
         // Radius falls back to the thickness, and the K-factor to the material's value for that
         // thickness and radius.
         var r = prevBendline?.Radius ?? thk;
         var kf = prevBendline?.KFactor ?? mtl.GetKFactor(thk, r);

         // Each new bend line starts at π/2 with the drawing's thickness.
         return new E2Bendline(pts, System.Math.PI / 2, thk) { Radius = r, KFactor = kf };
      }

      switch (phase)
      {
         case 0:
            {
               // Transfer bend from existing pline segment:
               if (UI.CtrlPressed)
               {
                  // Segment transfer is off in a boost session.
                  if (FX.BoostSession)
                  {
                     return null;
                  }
                  else if (this.Snap.Entity is E2Pline pe && pe.Pline.Count == 1)
                  {
                     var seg = this.Snap.Segment.Value;

                     // Only straight, non-degenerate segments qualify.
                     if (!seg.IsCurved && !seg.A.EQ(seg.B))
                     {
                        return GetBendLine( [seg.A, seg.B ]);
                     }
                  }

                  return null;
               }

               break;
            }

         case 1:
            {
               var p0 = Geo.P2(this.Arg[0], this.Arg[1]);

               // In keyboard mode the end point comes from boxes 2 and 3 instead of the mouse.
               if (this.KeyboardMode)
               {
                  this.P1 = Geo.P2(this.Arg[2], this.Arg[3]);
               }

               // Coincident points give no bend line.
               if (!p0.EQ(this.P1))
               {
                  return GetBendLine( [p0, this.P1]);
               }

               break;
            }
      }

      return null;
   }

   protected override void DrawMore()
   {
      // Rebuilt on every draw, so the preview follows the current mouse or typed values.
      this.mBendline = this.MakeBendline(this.Phase);

      if (this.mBendline != null)
      {
         Lux.Draw(EDraw.BuildColor, [this.P0, this.P1]);
      }
   }
   #endregion
}
