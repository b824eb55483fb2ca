/*
 * Arc through three points: the first phase previews a line to the second point, the next the full
 * arc.
 */
namespace Flux
{
   sealed class Arc3PMaker : Curve3PMaker
   {
      public Arc3PMaker(Drawing2 dwg) : base(dwg, EMode.Arc3P, 3, 356, 359) { }

      protected override Pline MakePline(int phase)
      {
         var p0 = Geo.P2(Arg[0], Arg[1]);

         switch (phase)
         {
            case 1: return Pline.MakeLine(p0, p0 + Dv1);
            case 2: return Pline.MakeArc(p0, p0 + Dv1, p0 + Dv2);
            default: return null;
         }
      }
   }
}
