namespace Flux
{
    /// <summary>An ordinate dimension: the distance of a feature point from the origin across a leader running at an
    /// angle (a vertical leader gives the X distance, a horizontal one the Y distance), written at the leader's end.</summary>
    [Serializable]
    public class E2DimOrd : E2Dimension
    {
        public E2DimOrd(Point2 feature, Point2 origin, Point2 leaderEnd, double angle, string text, ETextAlign align) : base(text)
            => (mFeature, mOrigin, mEnd, mAngle, Align) = (feature, origin, leaderEnd, angle, align);

        public override EKind DimType => EKind.Ordinate;
        public override Point2 PtDef => mFeature;
        public override Point2 PtTxtMid => mEnd.RadialMove(TxtSize / 3 + MainTextWidth / 2, mEnd.EQ(mFeature) ? mAngle : mFeature.AngleTo(mEnd));
        public Point2 Origin => mOrigin;
        public Point2 LeaderEnd => mEnd;
        /// <summary>The direction of the leader (radians).</summary>
        public double Angle => mAngle;
        /// <summary>Where the leader's end lies on the text.</summary>
        public ETextAlign Align { get; }

        /// <summary>True if the leader is nearer vertical than horizontal (the dimension gives X).</summary>
        public bool MeasuresX => Math.Abs(Math.Sin(mAngle)) >= Math.Abs(Math.Cos(mAngle));

        /// <summary>The signed distance from the origin (X or Y).</summary>
        public override double Value => MeasuresX ? mFeature.X - mOrigin.X : mFeature.Y - mOrigin.Y;

        protected override void Generate(List<Entity2> ents)
        {
            double a = mEnd.EQ(mFeature) ? mAngle : mFeature.AngleTo(mEnd), ra = Readable(a);
            if (mFeature.DistTo(mEnd) > Offset) Line(ents, mFeature.RadialMove(Offset, a), mEnd);
            var align = Align;
            if (Math.Abs(Geo.NormalizeAngle(ra - a)) > 1e-9 && align == ETextAlign.END) align = ETextAlign.Right;
            ents.Add(new E2Text(MainText, mEnd.RadialMove(TxtSize / 3, a), TxtSize, FontName, ra) { Alignment = align });
        }

        protected override void XFormDefs(Matrix2 xfm)
        {
            var d = xfm.ApplyVec(Vector2.UnitVec(mAngle));
            (mFeature, mOrigin, mEnd, mAngle) = (mFeature * xfm, mOrigin * xfm, mEnd * xfm, d.Slope);
        }

        Point2 mFeature, mOrigin, mEnd;
        double mAngle;
    }
}
