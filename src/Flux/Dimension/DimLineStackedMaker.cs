/*
 * Three linear dimension makers that differ only in default placement. The baseline maker stacks
 * each new dimension one row further out, counting left and right sides separately. The continue
 * maker starts the next dimension at the previous end point. The simple maker places the line at
 * the extent of the two points.
 */
namespace Flux;

class DimLineBaselineMaker : DimLineMaker
{
   int mcLBaseline, mcRBaseline;

   public DimLineBaselineMaker(Drawing2 dwg) : base(dwg, EMode.DBaseline, 3, 3545, 3548) => this.RestartPhase = 1;

   protected override void Completed()
   {
      // The side is judged by P2 against the line through P0 perpendicular to the dimension angle.
      var left = this.P2.LeftOf(this.P0, this.P0.RadialMove(1, this.Angle + Math.PI / 2));

      if (left)
      {
         this.mcLBaseline++;
      }
      else
      {
         this.mcRBaseline++;
      }

      base.Completed();
   }
   protected override Point2 DefaultPlacement(bool left)
   {
      // Works in a frame rotated so the dimension runs along X, taking the midpoint x and the
      // lower (left) or upper (right) y, then rotates back.
      var mid = this.P1.Rotate(this.P0, -this.Angle);
      var pt0 = 
         new Point2(this.P0.X/2 + mid.X/2, left ? Math.Min(this.P0.Y, mid.Y) : Math.Max(this.P0.Y, mid.Y))
         .Rotate(this.P0, this.Angle);

      var n = left ? this.mcLBaseline : this.mcRBaseline;
      var ds = this.Dwg.DimSettings;
      // Row n sits DimOffset + n·(DimExtend + DimTxtSize) out; e.g. offset 5, extend 2 and text 3
      // give 5, 10 and 15 for rows 0, 1 and 2.
      var dist = ds.DimOffset + n * (ds.DimExtend + ds.DimTxtSize);

      return pt0.RadialMove(dist, this.Angle + (left ? -Math.PI/2 : Math.PI/2));
   }
}

class DimLineContinueMaker : DimLineMaker
{
   public DimLineContinueMaker(Drawing2 dwg) : base(dwg, EMode.DContinue, 3, 3549, 3552) => this.RestartPhase = 1;

   protected override void Completed()
   {
      base.Completed();
      // The finished end point becomes the next start, chaining dimensions end to end.
      this.P0 = this.P1;
   }

   protected override Point2 DefaultPlacement(bool left)
   {
      var pt = this.P0.RadialMove(1, this.Angle + Math.PI / 2);
      var dist = this.P1.DistToLine(this.P0, pt) / 2;
      var mid = this.PtText.SnapToLine(this.P0, pt);

      return mid.RadialMove(dist, left ? this.Angle + Math.PI : this.Angle);
   }
}

class DimLineSimpleMaker(Drawing2 dwg) : DimLineMaker(dwg, EMode.DSimple, 3, 3541, 3544)
{
   protected override Point2 DefaultPlacement(bool left)
   {
      var mid = this.P1.Rotate(this.P0, -this.Angle);
      var pt0 = new Point2(this.P0.X / 2 + mid.X / 2, left ? Math.Min(this.P0.Y, mid.Y) : Math.Max(this.P0.Y, mid.Y));

      return pt0.Rotate(this.P0, this.Angle);
   }
}
