/*
 * Builds a circle tangent to three picked segments; with Ctrl, the second or third pick becomes a
 * pass-through point, stored as a zero-radius circle segment. OnMouse fills mSegs, rejecting a
 * click with no segment unless Ctrl supplies a point. In phase 2, MakePline hands the three
 * segments and pick points to Geo.GetTTTCircle.
 */
namespace Flux;

sealed class CircleTTTMaker(Drawing2 dwg) : OnePlineMaker(dwg, EMode.Circle3T, 3, 378, 0)
{
   protected override Pline MakePline(int phase)
   {
      if (phase == 2)
      {
         if (this.miPassThruFeedbackDrawn)
         {
            // Half-width of 4 pixels expressed in drawing units, so the cross keeps its screen
            // size at any zoom.
            var hw = 4.0 / Lux.UIScene.PixelsPerMM;

            Lux.Draw(EDraw.Line, Geo.P2(
               this.P1.X - hw, this.P1.Y - hw,
               this.P1.X + hw, this.P1.Y + hw,
               this.P1.X - hw, this.P1.Y + hw,
               this.P1.X + hw, this.P1.Y - hw));
         }

         if (this.mSegs[2] is Segment s2)
         {
            var tup = Geo.GetTTTCircle(this.mSegs[0].Value, this.mSegs[1].Value, s2, this.P0, this.P1, this.P2);
            if (tup != null)
            {
               return Pline.MakeCircle(tup.Item1, tup.Item2);
            }
         }
      }

      return null;
   }
   protected override void OnMouse(int phase, bool click)
   {
      Segment? seg = this.Snap.Segment;

      if (click)
      {
         // Phase 0 always needs a segment; later phases accept an empty pick when Ctrl supplies a
         // point.
         this.RejectClick = phase == 0 ? seg == null : seg == null && !UI.CtrlPressed;
      }

      switch (phase)
      {
         case 0:
            if (click && !this.RejectClick)
            {
               // A new first pick clears earlier segments.
               this.mSegs.Clear();
               this.mSegs[0] = seg;
            }
            break;

         case 1:
            if (click && !this.RejectClick)
            {
               if (UI.CtrlPressed)
               {
                  this.mSegs[1] = Pline.MakeCircle(this.P1, 0).Segs[0];
                  // The cross is drawn only when a UI scene exists, since its size comes from that
                  // scene.
                  this.miPassThruFeedbackDrawn = Lux.UIScene != null;
               }
               else
               {
                  this.mSegs[1] = seg;
                  this.miPassThruFeedbackDrawn = false;
               }
            }
            break;

         case 2:
            // The third entry follows the mouse on every move, so the preview updates before the
            // final click.
            this.mSegs[2] = UI.CtrlPressed ? Pline.MakeCircle(this.P2, 0).Segs[0] : seg;
            break;
      }
   }
   #region Private
   bool miPassThruFeedbackDrawn;
   readonly Segment?[] mSegs = new Segment?[3];
   #endregion
}
