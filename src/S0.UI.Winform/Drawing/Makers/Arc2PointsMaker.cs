/*
 * Arc from two endpoints and a centre; in the preview, Shift picks clockwise, the sign of Arg[0]
 * picks Minor, and Ctrl keeps both unchanged.
 */
namespace Flux
{
   sealed class Arc2PMaker : Curve2PMaker
   {
      public Arc2PMaker(Drawing2 dwg) : base(dwg, EMode.Arc2P, 2, 3519, 3521)
      {
         PhaseNeutralBoxes = "0"; // Allow switch between polyline / area
      }

      protected override Pline MakePline(int phase)
      {
         if (phase == 1)
         {
            if (!UI.CtrlPressed) { CCW = !UI.ShiftPressed; Minor = Arg[0] >= 0; }
            return Pline.MakeArc(Pt1, Cen, Pt2, CCW);
         }
         return null;
      }
   }
}
