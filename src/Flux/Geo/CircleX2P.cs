/*
 * Makes a full circle through two points, using the centre and radius from the two-point curve
 * base.
 */
namespace Flux;

sealed class Circle2PMaker : Curve2PMaker
{
   public Circle2PMaker(Drawing2 dwg) : base(dwg, EMode.Circle2P, 2, 3522, 3524)
   {
      this.CtrlClickFinish = true;
      this.PhaseNeutralBoxes = "0";
   }
   protected override Pline MakePline(int phase)
   {
      if (phase == 1)
      {
         // Without Ctrl, Shift selects clockwise, and a non-negative box 0 selects the minor
         // solution.
         if (!UI.CtrlPressed)
         {
            this.CCW = !UI.ShiftPressed;
            this.Minor = this.Arg[0] >= 0;
         }

         return Pline.MakeCircle(this.Cen, this.Radius);
      }

      return null;
   }
}
