/*
 * Makes a circle through three points: the first from boxes 0 and 1, the others from the offsets
 * Dv1 and Dv2, with a line preview after the second point.
 */
namespace Flux;

sealed class Circle3PMaker : Curve3PMaker
{
   public Circle3PMaker(Drawing2 dwg) : base(dwg, EMode.Circle3P, 3, 2503, 2506)
   {
   }
   protected override Pline MakePline(int phase)
   {
      var p = Geo.P2(this.Arg[0], this.Arg[1]);
      var p0 = p + this.Dv1;
      var p1 = p + this.Dv2;

      return phase switch
      {
         1 => Pline.MakeLine(p, p0),
         2 => Pline.MakeCircle(p, p0, p1),
         _ => null,
      };
   }
}
