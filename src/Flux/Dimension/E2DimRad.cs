namespace Flux
{
    /// <summary>A radius or diameter dimension of a circle or arc: a line from the centre (radius) or across the circle
    /// (diameter) towards the text point, running on to it when it lies outside, with arrows at the circle; optionally
    /// a cross marks the centre.</summary>
    [Serializable]
    public class E2DimRad : E2Dimension
    {
        public new enum EKind { Radius, Diameter }

        public E2DimRad(Point2 center, double radius, Point2 pt, EKind kind, string text, bool centerMark) : base(text)
            => (mCen, mRadius, mPt, Kind, CenterMark) = (center, radius, pt, kind, centerMark);

        public override E2Dimension.EKind DimType => E2Dimension.EKind.Radius;
        public override Point2 PtDef => mCen;
        public override Point2 PtTxtMid => mPt;
        public Point2 Center => mCen;
        public double Radius => mRadius;
        public EKind Kind { get; }
        /// <summary>True to mark the centre with a cross.</summary>
        public bool CenterMark { get; }

        public override double Value => Kind == EKind.Diameter ? 2 * mRadius : mRadius;
        public override string ValueText => (Kind == EKind.Diameter ? "Ø" : "R") + base.ValueText;

        protected override void Generate(List<Entity2> ents)
        {
            double a = mPt.EQ(mCen) ? 0 : mCen.AngleTo(mPt), d = mCen.DistTo(mPt);
            var e = mCen.RadialMove(mRadius, a);
            var start = Kind == EKind.Diameter ? mCen.RadialMove(-mRadius, a) : mCen;
            Line(ents, start, d > mRadius ? mPt : e);
            Arrow(ents, e, a);
            if (Kind == EKind.Diameter) Arrow(ents, start, a + Math.PI);
            if (CenterMark)
            {
                double s = ArrowSize;
                Line(ents, mCen.MoveX(-s), mCen.MoveX(s));
                Line(ents, mCen.MoveY(-s), mCen.MoveY(s));
            }
            Texts(ents, mPt, a);
        }

        protected override void XFormDefs(Matrix2 xfm)
        {
            var c = mCen * xfm;
            mRadius = c.DistTo(mCen.MoveX(mRadius) * xfm);
            (mCen, mPt) = (c, mPt * xfm);
        }

        Point2 mCen, mPt;
        double mRadius;
    }
}
