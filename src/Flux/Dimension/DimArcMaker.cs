/*
 * Builds a radius dimension, or a diameter one while Ctrl is held, for the arc or circle segment
 * under the mouse, passing iCenterPoint through to the dimension.
 */
namespace Flux;

class DimArcMaker : DimensionMaker
{
   Segment? mSeg;
   readonly bool iCenterPoint;

   public DimArcMaker(Drawing2 dwg, bool iCenter) : base(dwg, iCenter ? EMode.DRadiusCenter : EMode.DRadius, 1, 3559, 3560)
      => this.iCenterPoint = iCenter;
   protected override void Completed()
   {
      base.Completed();
      this.mSeg = null;
   }
   protected override E2Dimension MakeDim(int phase)
   {
      if (this.mSeg == null)
      {
         return null;
      }

      var s = this.mSeg.Value;
      var kind = UI.CtrlPressed ? E2DimRad.EKind.Diameter : E2DimRad.EKind.Radius;
      var rdim = new E2DimRad(s.Center, s.Radius, GLMouse.Pos2D, kind, this.Text, this.iCenterPoint);

      rdim.SetDwg(this.Dwg);
      return rdim;
   }
   protected override void OnMouse(int phase, bool click)
   {
      this.mSeg = this.Snap.Segment;
      
      if (this.mSeg != null)
      {
         var s = this.mSeg.Value;

         // Straight segments are ignored, as are arcs whose centre coincides with P0, leaving
         // MakeDim nothing to build.
         if (!s.IsCurved || s.Center.EQ(this.P0))
         {
            this.mSeg = null;
         }
      }
   }
}
