namespace Flux
{
    /// <summary>A single-line text in a drawing, drawn as stroke-font outlines (VectorFont).</summary>
    [Serializable]
    public class E2Text : Entity2
    {
        public E2Text(string text, Point2 pt, double height, string fontname, double angle = 0, bool trueType = false)
            => (mText, mPt, mHeight, mFont, mAngle, IsTrueType) = (text, pt, height, fontname, angle, trueType);

        public string Text { get => mText; set { mText = value; Redraw(); } }
        public Point2 Pt { get => mPt; set { mPt = value; Redraw(); } }
        /// <summary>Cap height.</summary>
        public double Height { get => mHeight; set { mHeight = value; Redraw(); } }
        public string Fontname { get => mFont; set { mFont = value; Redraw(); } }
        /// <summary>Direction of the baseline (radians).</summary>
        public double Angle { get => mAngle; set { mAngle = value; Redraw(); } }
        /// <summary>Width factor of the characters.</summary>
        public double XScale { get => mXScale; set { mXScale = value; Redraw(); } }
        /// <summary>Slant of the characters (radians, positive leans right).</summary>
        public double Oblique { get => mOblique; set { mOblique = value; Redraw(); } }
        /// <summary>Where Pt lies on the text.</summary>
        public ETextAlign Alignment { get => mAlign; set { mAlign = value; Redraw(); } }
        /// <summary>True if the font named is a TrueType font (it is still outlined with the stroke font).</summary>
        public bool IsTrueType { get; set; }

        /// <summary>The outlines of the text, placed in the drawing.</summary>
        public List<Pline> Plines
        {
            get
            {
                double sx = mHeight * mXScale, sy = mHeight, w = VectorFont.Width(mText) * sx, sh = Math.Tan(mOblique);
                int a = (int) mAlign;
                double dx = a is >= 1 and <= 9 ? -((a - 1) % 3) * w / 2 : 0;
                double dy = a is >= 1 and <= 9 ? -(2 - (a - 1) / 3) * sy / 2 : 0;
                double c = Math.Cos(mAngle), s = Math.Sin(mAngle);
                return VectorFont.GetStrokes(mText, (x, y) =>
                {
                    double u = x * sx + y * sy * sh + dx, v = y * sy + dy;
                    return new Point2(mPt.X + u * c - v * s, mPt.Y + u * s + v * c);
                });
            }
        }

        public override Bound2 Bound => Drawing2.Union(Plines.Select(p => new E2Pline(p)));
        public override double DistTo(Point2 pt) => Plines.Select(p => p.DistTo(pt)).DefaultIfEmpty(mPt.DistTo(pt)).Min();

        public override void XForm(Matrix2 xfm)
        {
            var o = mPt * xfm;
            var v = mPt.RadialMove(1, mAngle) * xfm - o;
            mHeight *= Math.Sqrt(v.X * v.X + v.Y * v.Y);
            mAngle = Math.Atan2(v.Y, v.X);
            Pt = o;
        }

        protected override void CopyDeep() { }

        string mText, mFont;
        Point2 mPt;
        double mHeight, mAngle, mXScale = 1, mOblique;
        ETextAlign mAlign = ETextAlign.BaselineLeft;
    }
}
