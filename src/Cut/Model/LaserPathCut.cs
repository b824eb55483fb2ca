namespace Flux
{
    /// <summary>A laser cut along the polyline of a drawing entity: its contour is the entity's polyline, so the cut
    /// follows every change of the drawing.</summary>
    public abstract class LaserPathCut : TraceCut
    {
        protected LaserPathCut(E2Pline entity, CutConfig config) : base(entity, config) { }

        public override Pline Contour => EntityPline.Pline;
    }
}
