namespace Flux
{
    /// <summary>An angular dimension: an arc about the centre, through the text point, between the rays to P1 and P2
    /// (the side holding the text point). From points: extension lines run from P1 and P2; from lines: from P4 and P5,
    /// the ends of the picked lines. The arc-length tool makes one with the length as its text.</summary>
    [Serializable]
    public class E2DimAngle : E2Dimension
    {
        public E2DimAngle(Point2 center, Point2 p1, Point2 p2, Point2 pt, string text, bool fromPoints, bool completed)
            : this(center, p1, p2, Point2.Nil, Point2.Nil, pt, text, fromPoints, completed) { }

        public E2DimAngle(Point2 center, Point2 p1, Point2 p2, Point2 p4, Point2 p5, Point2 pt, string text, bool fromPoints, bool completed)
            : base(text)
        {
            (mCen, mP1, mP2, mP4, mP5, mPt) = (center, p1, p2, p4, p5, pt);
            FromPoints = fromPoints;
            IsCompleted = completed;
        }

        public override EKind DimType => EKind.Angular;
        public override Point2 PtDef => mCen;
        public override Point2 PtTxtMid => mPt;
        public Point2 Center => mCen;
        public Point2 P1 => mP1;
        public Point2 P2 => mP2;
        public Point2 P4 => mP4;
        public Point2 P5 => mP5;

        /// <summary>True if the extension lines run from P1/P2 (picked points), false if from P4/P5 (ends of picked lines).</summary>
        public bool FromPoints { get; }

        /// <summary>False while the tool still shows it as a preview.</summary>
        public bool IsCompleted { get; }

        /// <summary>The angle in degrees.</summary>
        public override double Value => Sweep(out _).R2D();

        public override string ValueText => Value.ToS(Settings.DimAngDecimals) + "°";

        protected override void Generate(List<Entity2> ents)
        {
            double sweep = Sweep(out double a0), r = mCen.DistTo(mPt);
            Point2 e1 = mCen.RadialMove(r, a0), e2 = mCen.RadialMove(r, a0 + sweep);
            bool startsAtP1 = Norm(mCen.AngleTo(mP1) - a0) < 1e-9;
            Point2 b1 = FromPoints || mP4.IsNil ? mP1 : mP4, b2 = FromPoints || mP5.IsNil ? mP2 : mP5;
            ExtLine(ents, startsAtP1 ? b1 : b2, e1);
            ExtLine(ents, startsAtP1 ? b2 : b1, e2);
            if (sweep > 1e-9) ents.Add(new E2Pline(Pline.MakeArc(e1, mCen, e2, true)));
            Arrow(ents, e1, a0 - Math.PI / 2);
            Arrow(ents, e2, a0 + sweep + Math.PI / 2);
            Texts(ents, mPt, mCen.AngleTo(mPt) + Math.PI / 2);
        }

        protected override void XFormDefs(Matrix2 xfm)
        {
            (mCen, mP1, mP2, mPt) = (mCen * xfm, mP1 * xfm, mP2 * xfm, mPt * xfm);
            if (!mP4.IsNil) mP4 *= xfm;
            if (!mP5.IsNil) mP5 *= xfm;
        }

        /// <summary>The counter-clockwise sweep of the arc from its start angle a0 (the ray on the text point's side).</summary>
        double Sweep(out double a0)
        {
            double a1 = mCen.AngleTo(mP1), a2 = mCen.AngleTo(mP2), s = Norm(a2 - a1);
            if (Norm(mCen.AngleTo(mPt) - a1) <= s) { a0 = a1; return s; }
            a0 = a2;
            return 2 * Math.PI - s;
        }

        static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }

        Point2 mCen, mP1, mP2, mP4, mP5, mPt;
    }
}
