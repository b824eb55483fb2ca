/*
 * Draws a circle from a centre and a radius: phase 0 sets the centre boxes, phase 1 measures the
 * radius to the mouse, and boxes 2 and 3 hold radius and diameter kept in step.
 */
namespace Flux;

sealed class CircleMaker : OnePlineMaker
{
   double mR;

   public CircleMaker(Drawing2 dwg) : base(dwg, EMode.Circle, 2, 360, 362) => this.CtrlClickFinish = true;
   protected override void OnMouse(int phase, bool click)
   {
      switch (phase)
      {
         case 0:
            this.Set(0, this.P0, click);
            break;

         case 1:
            this.mR = this.P0.DistTo(this.P1);

            this.Set(2, this.mR, click);
            this.Set(3, this.mR * 2, click);
            break;
      }
   }
   protected override void TypedIn(int box, double value)
   {
      switch (box)
      {
         case 0: this.P0 = Geo.P2(value, this.P0.Y); break;
         case 1: this.P0 = Geo.P2(this.P0.X, value); break;
         // Typing either box updates mR and the other box; e.g. a diameter of 10 sets the radius
         // to 5.
         case 2: this.Set(3, (this.mR = value) * 2, true); break;
         case 3: this.Set(2, this.mR = value / 2, true); break;
      }
   }
   protected override Pline MakePline(int phase)
   {
      // The circle appears once the centre is fixed, centred on boxes 0 and 1.
      return phase switch
      {
         1 => Pline.MakeCircle(Geo.P2(this.Arg[0], this.Arg[1]), this.mR),
         _ => null,
      };
   }
}
