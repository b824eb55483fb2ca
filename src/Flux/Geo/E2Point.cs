/*
 * Holds one point as a drawing entity; changing it, directly or through XForm, calls Redraw so
 * watchers hear of it and the drawing's cached bound is dropped.
 */
namespace Flux
{
    /// <summary>A point in a drawing (a punch position, a marker).</summary>
    [Serializable]
    public class E2Point : Entity2
    {
        public E2Point(Point2 pt) => mPt = pt;

        public Point2 Pt
        {
            get => mPt;
            set { mPt = value; Redraw(); }
        }

        /// <summary>
        /// A bound of no width or height, lying at the point itself.
        /// </summary>
        public override Bound2 Bound => new(mPt.X, mPt.Y, mPt.X, mPt.Y);
        public override void XForm(Matrix2 xfm) => Pt = mPt * xfm;
        public override double DistTo(Point2 pt) => mPt.DistTo(pt);
        protected override void CopyDeep() { }

        Point2 mPt;
    }
}
