namespace Flux
{
    /// <summary>A spline curve in a drawing, kept by its control points.</summary>
    [Serializable]
    public class E2Spline : Entity2
    {
        public E2Spline(Spline2 spline) => mSpline = spline;

        public Spline2 Spline { get => mSpline; set { mSpline = value; Redraw(); } }

        /// <summary>Points that enclose the curve (its control points: the curve lies in their hull).</summary>
        public IEnumerable<Point2> GetOuterPoints() => mSpline.Ctrl;

        /// <summary>Moves control point i by a transform.</summary>
        public void XFormCPt(int i, Matrix2 xfm)
        {
            mSpline.Ctrl[i] = mSpline.Ctrl[i] * xfm;
            Redraw();
        }

        public override Bound2 Bound
        {
            get
            {
                var pts = mSpline.Ctrl;
                return pts.Count == 0 ? Bound2.Empty
                    : new Bound2(pts.Min(a => a.X), pts.Min(a => a.Y), pts.Max(a => a.X), pts.Max(a => a.Y));
            }
        }

        public override double DistTo(Point2 pt)
        {
            var b = Bound;
            double pitch = Math.Max(1e-3, Math.Max(b.Width, b.Height) / 500);
            return mSpline.DiscretizeToLines(pitch).DistTo(pt);
        }

        public override void XForm(Matrix2 xfm)
        {
            for (int i = 0; i < mSpline.Ctrl.Count; i++) mSpline.Ctrl[i] = mSpline.Ctrl[i] * xfm;
            Redraw();
        }

        protected override void CopyDeep() => mSpline = mSpline.Clone();

        Spline2 mSpline;
    }
}
