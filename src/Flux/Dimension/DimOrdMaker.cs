/*
 * Two ordinate dimension makers measure P1 from the origin P0, one along X and one along Y. The
 * leader end normally sits DimExtend + DimOffset from P1, upward for X and rightward for Y. With
 * Ctrl it is pushed past the drawing bound on the side nearer P1, six times DimExtend beyond it.
 */
namespace Flux;

class DimOrdHorzMaker : DimensionMaker
{
   public DimOrdHorzMaker(Drawing2 dwg) : base(dwg, EMode.DHorzOrdinate, 2, 3553, 3555) => this.RestartPhase = 1;

   protected override E2Dimension MakeDim(int phase)
   {
      if (phase == 0)
      {
         return null;
      }

      var ds = this.Dwg.DimSettings;
      var pt1 = this.P1;
      E2DimOrd dim;

      if (!UI.CtrlPressed)
      {
         pt1 = pt1.RadialMove(ds.DimExtend + ds.DimOffset, Math.PI/2);
      }
      else
      {
         var bd = this.Dwg.Bound;
         var ext = ds.DimExtend * 6;
         // E.g. bound y 0..100, P1.Y = 20 and DimExtend 2: P1 is nearer the bottom, so the leader
         // ends at y = -12.
         var ymax = Math.Abs(this.P1.Y - bd.YMax) > Math.Abs(this.P1.Y - bd.YMin) ? bd.YMin - ext : bd.YMax + ext;

         pt1 = pt1.WithY(ymax);
      }

      // Angle π/2 matches the upward leader offset used above.
      dim = new E2DimOrd(this.P1, this.P0, pt1, Math.PI/2, this.Text, ETextAlign.END);
      dim.SetDwg(this.Dwg);

      return dim;
   }
   protected override void OnMouse(int phase, bool click) { }
}

class DimOrdVertMaker : DimensionMaker
{
   public DimOrdVertMaker(Drawing2 dwg) : base(dwg, EMode.DVertOrdinate, 2, 3556, 3558) => this.RestartPhase = 1;

   protected override E2Dimension MakeDim(int phase)
   {
      if (phase == 1)
      {
         var ds = this.Dwg.DimSettings;
         var pt1 = this.P1;
         E2DimOrd dim;

         if (!UI.CtrlPressed)
         {
            // Angle 0 moves the leader end to the right.
            pt1 = pt1.RadialMove(ds.DimExtend + ds.DimOffset, 0);
         }
         else
         {
            var bd = this.Dwg.Bound;
            var ext = ds.DimExtend * 6;
            // Same rule as the X ordinate, applied to the horizontal bound.
            var xmax = Math.Abs(this.P1.X - bd.XMax) > Math.Abs(this.P1.X - bd.XMin) ? bd.XMin - ext : bd.XMax + ext;

            pt1 = pt1.WithX(xmax);
         }
         dim = new E2DimOrd(this.P1, this.P0, pt1, 0, this.Text, ETextAlign.END);
         dim.SetDwg(this.Dwg);
         return dim;
      }

      return null;
   }
   protected override void OnMouse(int phase, bool click) { }
}
