namespace Flux
{
    /// <summary>A polyline (lines and arcs, open or closed) in a drawing.</summary>
    [Serializable]
    public class E2Pline : Entity2
    {
        public E2Pline(Pline pline) => mPline = pline;

        public Pline Pline
        {
            get => mPline;
            set { mPline = value; Redraw(); }
        }

        /// <summary>Indices of segments that must be cut with high quality (null: none).</summary>
        public HashSet<int> HighQualitySegments { get; set; }

        public override Bound2 Bound => mPline.Bound;
        public override void XForm(Matrix2 xfm) { mPline.Xform(xfm); Redraw(); }
        public override double DistTo(Point2 pt) => mPline.DistTo(pt);

        protected override void CopyDeep()
        {
            mPline = mPline.Clone();
            if (HighQualitySegments != null) HighQualitySegments = [.. HighQualitySegments];
        }

        Pline mPline;
    }
}
