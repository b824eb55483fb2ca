namespace Flux
{
    /// <summary>A linear dimension between two points, measured along a direction (horizontal, vertical, aligned; the
    /// baseline and chained tools make these too): the dimension line runs through the text point in that direction.</summary>
    [Serializable]
    public class E2Dim2P : E2Dimension
    {
        public E2Dim2P(Point2 p1, Point2 p2, Point2 ptText, double angle, string text) : base(text)
            => (mP1, mP2, mPtText, mAngle) = (p1, p2, ptText, angle);

        public override EKind DimType => EKind.Linear;
        public override Point2 PtDef => mP1;
        public override Point2 PtTxtMid => mPtText;
        public Point2 P1 => mP1;
        public Point2 P2 => mP2;
        /// <summary>The direction measured along (radians).</summary>
        public double Angle => mAngle;

        /// <summary>The distance between the points along the direction.</summary>
        public override double Value => Math.Abs(Vector2.UnitVec(mAngle).Dot(mP2 - mP1));

        protected override void Generate(List<Entity2> ents)
        {
            Point2 q1 = Foot(mP1), q2 = Foot(mP2);
            ExtLine(ents, mP1, q1);
            ExtLine(ents, mP2, q2);
            double a = q1.AngleTo(q2), s = ArrowSize;
            if (q1.EQ(q2)) a = mAngle;
            if (Value < 2.5 * s)
            {   // Too short: arrows outside, pointing in
                Line(ents, q1.RadialMove(-2 * s, a), q2.RadialMove(2 * s, a));
                Arrow(ents, q1, a);
                Arrow(ents, q2, a + Math.PI);
            }
            else
            {
                Line(ents, q1, q2);
                Arrow(ents, q1, a + Math.PI);
                Arrow(ents, q2, a);
            }
            Texts(ents, mPtText, mAngle);
        }

        protected override void XFormDefs(Matrix2 xfm)
        {
            var d = xfm.ApplyVec(Vector2.UnitVec(mAngle));
            (mP1, mP2, mPtText, mAngle) = (mP1 * xfm, mP2 * xfm, mPtText * xfm, d.Slope);
        }

        /// <summary>A point projected on the dimension line.</summary>
        Point2 Foot(Point2 p) => p.SnapToLine(mPtText, mPtText.RadialMove(1, mAngle));

        Point2 mP1, mP2, mPtText;
        double mAngle;
    }
}
