/*
 * Dimensions pline segments: a straight segment gets an aligned two-point dimension, and an arc
 * gets an angular dimension labelled with its arc length. OnMouse picks the segment in phase 0
 * and, in phase 1, derives side and offset from the mouse; MakeDim places the dimension at that
 * offset from the segment midpoint. On completion Ctrl dimensions the picked segment at a default
 * offset, and Shift dimensions every segment of the snapped pline.
 */
namespace Flux;

class DimSegmentMaker : DimensionMaker
{
   Segment? mSeg;
   double mDist;
   bool mLeft;

   public DimSegmentMaker(Drawing2 dwg) : base(dwg, EMode.DSegment, 2, 3585, 3587) => this.CtrlClickFinish = true;
   protected override void Completed()
   {
      // Ctrl and Shift both need the snapped entity to be a pline; otherwise nothing is added.
      if (UI.CtrlPressed || UI.ShiftPressed)
      {
         if (this.Snap.Entity is not E2Pline pe)
         {
            this.Snap.RefPoint = Point2.Nil;
            return;
         }

         var ext = this.Dwg.DimSettings.DimExtend;
         var off = this.Dwg.DimSettings.DimOffset;

         // The side comes from where P0 lies along the segment; past the middle puts it on the
         // left.
         this.mLeft = this.mSeg.Value.GetLie(this.P0) > 0.5;

         if (UI.CtrlPressed)
         {
            // Arcs get one more DimExtend of clearance; e.g. extend 2 and offset 3 give 5 for a
            // line and 7 for an arc.
            this.mDist = ext + off;

            if (this.mSeg.Value.IsCurved)
            {
               this.mDist += ext;
            }

            var dim = this.MakeDim(this.CPhases - 1);

            if (dim != null)
            {
               this.Dwg.Entities.Add(dim);
            }
         }
         else
         {
            // Shift reuses mSeg and mDist for each segment in turn, keeping the side chosen above.
            pe.Pline.Segs.ForEach(s =>
            {
               this.mSeg = s;
               this.mDist = ext + off;

               if (s.IsCurved)
               {
                  this.mDist += ext;
               }

               var dim = this.MakeDim(this.CPhases - 1);

               if (dim != null)
               {
                  this.Dwg.Entities.Add(dim);
               }
            });
         }

         this.Snap.RefPoint = Point2.Nil;
      }
      else
      {
         base.Completed();
      }

      this.mSeg = null;
   }
   protected override void OnMouse(int phase, bool click)
   {
      if (phase == 0)
      {
         if (click)
         {
            this.mSeg = this.Snap.Segment;

            if (this.mSeg == null)
            {
               // A click with no segment under the mouse is rejected, so phase 0 repeats.
               this.RejectClick = true;
            }
            else if (UI.ShiftPressed)
            {
               // A Shift pick skips the placement phase.
               ++this.Phase;
            }
         }
      }

      if (phase == 1)
      {
         var seg = this.mSeg.Value;

         this.mLeft = this.P1.LeftOf(seg.A, seg.B);

         // For arcs the side is measured against the tangent at the mouse's projection onto the
         // circle, not against the chord.
         if (seg.IsCurved)
         {
            var q = this.P1.SnapToCircle(seg.Center, seg.Radius);
            var dir = q.RadialMove(1, seg.GetSlopeAt(seg.GetLie(q)));

            this.mLeft = this.P1.LeftOf(q, dir);
         }

         this.mDist = seg.DistTo(this.P1, true);
      }
   }

   protected override E2Dimension MakeDim(int phase)
   {
      if (phase == 0)
      {
         return null;
      }

      if (this.mSeg is not Segment s)
      {
         return null;
      }

      // The dimension line is offset perpendicular to the slope at mid-parameter, turned left or
      // right by π/2.
      var sl = s.GetSlopeAt(0.5) + (this.mLeft ? Math.PI / 2 : -Math.PI / 2);
      var pt = s.Midpoint.RadialMove(this.mDist, sl);
      E2Dimension dim;

      if (s.IsCurved)
      {
         var txt = this.Text;
         // Blank text becomes the arc length at the linear decimals setting.
         if (txt.IsBlank())
         {
            txt = s.Length.ToS(this.Dwg.DimSettings.DimLinDecimals);
         }
         dim = new E2DimAngle(s.Center, s.A, s.B, pt, txt, true, false);
      }
      else
      {
         dim = new E2Dim2P(s.A, s.B, pt, s.Slope, this.Text);
      }
      dim.SetDwg(this.Dwg);
      return dim;
   }
}
