/*
 * Builds a circle of a given radius tangent to two segments, or with Ctrl tangent to one segment
 * and through the second point. Box 0 holds the radius and box 1 the diameter, kept in step. A
 * static field carries the last radius over to the next use of the tool.
 */
namespace Flux;

sealed class CircleTTRMaker : OnePlineMaker
{
   public CircleTTRMaker(Drawing2 dwg) : base(dwg, EMode.Circle2T, 2, 2518, 2520)
   {
      this.TypingShiftsPhase = false;
      this.KeyboardMouseTandem = true;
      this.Arg[0] = Radius;
      this.Arg[1] = Radius * 2;
   }
   protected override void Completed()
   {
      base.Completed();
      Radius = this.Arg[0]; // save for next work session
   }
   protected override void TypedIn(int box, double value)
   {
      switch (box)
      {
         case 0: this.Set(1, value * 2, true); break;
         case 1: this.Set(0, value / 2, true); break;
      }
   }
   protected override Pline MakePline(int phase)
   {
      if (phase == 1 && this.mSegs[0] is Segment s0)
      {
         var r = this.Arg[0];
         // When no centre is found the result is Nil and no circle is made.
         var c =
            UI.CtrlPressed ? Geo.GetTRCircle(s0, this.P0, this.P1, r) :
            this.mSegs[1] is Segment s1 ? Geo.GetTTRCircle(s0, s1, this.P0, this.P1, r) : Point2.Nil;

         if (!c.IsNil)
         {
            return Pline.MakeCircle(c, r);
         }
      }

      return null;
   }

   protected override void OnMouse(int phase, bool click)
   {
      Segment? seg = this.Snap.Segment;

      if (click)
      {
         this.RejectClick = phase == 0 ? seg == null : seg == null && !UI.CtrlPressed;
      }
      if (phase == 0 && click && !this.RejectClick)
      {
         this.mSegs.Clear();
         this.mSegs[0] = seg;
      }
      else if (!UI.CtrlPressed)
      {
         this.mSegs[1] = seg;
      }
   }
   #region Private
   /// <summary>
   /// Shared by every instance; it starts at four inches.
   /// </summary>
   static double Radius = 4 * Widget.AnInch;
   readonly Segment?[] mSegs = new Segment?[2];
   #endregion
}
