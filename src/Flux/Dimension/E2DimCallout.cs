namespace Flux
{
    /// <summary>A callout: a leader with an arrow at the pointed-at point, a short shoulder at its other end and the text.</summary>
    [Serializable]
    public class E2DimCallout : E2Dimension
    {
        public E2DimCallout(Point2 pt, Point2 ptLeader, string text) : base(text) => (mPt, mLeader) = (pt, ptLeader);

        public override EKind DimType => EKind.Label;
        public override Point2 PtDef => mPt;
        public override Point2 PtTxtMid => mLeader.MoveX(Side * (ArrowSize + TxtSize / 3 + MainTextWidth / 2));
        public Point2 Pt => mPt;
        public Point2 PtLeader => mLeader;

        public override double Value => double.NaN;
        public override string ValueText => "";

        protected override void Generate(List<Entity2> ents)
        {
            var shoulder = mLeader.MoveX(Side * ArrowSize);
            Line(ents, mPt, mLeader);
            Line(ents, mLeader, shoulder);
            if (!mPt.EQ(mLeader)) Arrow(ents, mPt, mLeader.AngleTo(mPt));
            ents.Add(new E2Text(MainText, shoulder.MoveX(Side * TxtSize / 3), TxtSize, FontName)
                { Alignment = Side > 0 ? ETextAlign.END : ETextAlign.Right });
        }

        protected override void XFormDefs(Matrix2 xfm) => (mPt, mLeader) = (mPt * xfm, mLeader * xfm);

        /// <summary>1 if the text goes right of the leader, -1 if left.</summary>
        int Side => mLeader.X >= mPt.X ? 1 : -1;

        Point2 mPt, mLeader;
    }
}
