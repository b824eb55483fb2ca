namespace Flux
{
    /// <summary>A dimension in a drawing. Its lines, arrows and text are generated into an anonymous block (Block) from its
    /// defining points and the look (arrow size, extension, offset, text size: its own, else the drawing's DimSettings).
    /// Text: "main|note"; a blank main text shows the measured value, "&lt;&gt;" in it stands for that value; the note
    /// is written on the other side of the dimension line.</summary>
    [Serializable]
    public abstract class E2Dimension : Entity2
    {
        /// <summary>What a dimension measures (panels show the style fields that apply).</summary>
        public enum EKind { Generic, Linear, Angular, Radius, Ordinate, Label, ListOfHoles }

        protected E2Dimension(string text) => mText = text ?? "";

        public abstract EKind DimType { get; }

        /// <summary>The point the dimension is defined from (its first measured point, centre or feature).</summary>
        public abstract Point2 PtDef { get; }

        /// <summary>The middle of the dimension's text.</summary>
        public abstract Point2 PtTxtMid { get; }

        /// <summary>The measured value (length in mm, angle in degrees; NaN for a label).</summary>
        public abstract double Value { get; }

        /// <summary>The typed text ("main|note", see the class).</summary>
        public string Text { get => mText; set { mText = value ?? ""; Invalidate(); } }

        /// <summary>The measured value as shown (decimals from the settings).</summary>
        public virtual string ValueText => Value.ToS(Settings.DimLinDecimals);

        /// <summary>The main text shown.</summary>
        public string MainText
        {
            get
            {
                var main = mText.Split('|')[0];
                return main.IsBlank() ? ValueText : main.Replace("<>", ValueText);
            }
        }

        /// <summary>The note shown on the other side of the dimension line ("" if none).</summary>
        public string NoteText { get { int i = mText.IndexOf('|'); return i < 0 ? "" : mText[(i + 1)..]; } }

        public double ArrowSize { get => Or(mArrow, Settings.ArrowSize); set { mArrow = value; Invalidate(); } }
        /// <summary>How far extension lines run past the dimension line.</summary>
        public double Extend { get => Or(mExtend, Settings.DimExtend); set { mExtend = value; Invalidate(); } }
        /// <summary>The gap between a measured point and its extension line.</summary>
        public double Offset { get => Or(mOffset, Settings.DimOffset); set { mOffset = value; Invalidate(); } }
        public double TxtSize { get => Or(mTxtSize, Settings.DimTxtSize); set { mTxtSize = value; Invalidate(); } }
        /// <summary>Where the text sits relative to the dimension line.</summary>
        public Sheaf.EDimTextPos TxtPos { get => mTxtPos; set { mTxtPos = value; Invalidate(); } }

        /// <summary>Its own arrow size, extension, offset and text size (NaN: the drawing's), as the part file keeps them.</summary>
        internal double[] OwnStyle
        {
            get => [mArrow, mExtend, mOffset, mTxtSize];
            set { (mArrow, mExtend, mOffset, mTxtSize) = (value[0], value[1], value[2], value[3]); Invalidate(); }
        }

        /// <summary>The generated lines, arrows and text (made again when the dimension or its settings changed).</summary>
        public Block2 Block
        {
            get
            {
                if (mBlock == null || mBlockFor != Look)
                {
                    mBlock ??= new Block2("*D" + UID);
                    mBlock.Entities.Clear();
                    Generate(mBlock.Entities);
                    mBlockFor = Look;
                }
                return mBlock;
            }
        }

        public override Bound2 Bound => Drawing2.Union(Block.Entities);
        public override double DistTo(Point2 pt) => Block.Entities.Select(a => a.DistTo(pt)).DefaultIfEmpty(double.MaxValue).Min();

        public override void XForm(Matrix2 xfm) { XFormDefs(xfm); Invalidate(); }

        /// <summary>Transforms the defining points.</summary>
        protected abstract void XFormDefs(Matrix2 xfm);

        /// <summary>Adds the dimension's lines, arrows and texts to the list.</summary>
        protected abstract void Generate(List<Entity2> ents);

        protected override void CopyDeep() { mBlock = null; mBlockFor = null; }

        /// <summary>Forgets the generated block and redraws.</summary>
        protected void Invalidate() { mBlockFor = null; Redraw(); }

        protected DimSettings Settings => Dwg?.DimSettings ?? sDefault;

        /// <summary>The settings' values (the block is made again when they change).</summary>
        (double, double, double, int, int, double) Look
            => (Settings.DimExtend, Settings.DimOffset, Settings.DimTxtSize, Settings.DimLinDecimals, Settings.DimAngDecimals, Settings.ArrowSize);

        //--- Generation helpers
        protected static void Line(List<Entity2> ents, Point2 a, Point2 b) { if (!a.EQ(b)) ents.Add(new E2Pline(Pline.MakeLine(a, b))); }

        /// <summary>A filled arrow head with its tip at tip, pointing in direction dir.</summary>
        protected void Arrow(List<Entity2> ents, Point2 tip, double dir)
        {
            double s = ArrowSize;
            var back = tip.RadialMove(-s, dir);
            ents.Add(new E2Pline(new Pline().AddM(tip, back.RadialMove(s / 6, dir + Math.PI / 2), back.RadialMove(s / 6, dir - Math.PI / 2)).Close()));
        }

        /// <summary>An extension line from a measured point p towards q on the dimension line: it starts Offset from p
        /// and runs Extend past q (none if p lies on the dimension line).</summary>
        protected void ExtLine(List<Entity2> ents, Point2 p, Point2 q)
        {
            double d = p.DistTo(q);
            if (d <= Offset + 1e-9) return;
            double a = p.AngleTo(q);
            Line(ents, p.RadialMove(Offset, a), q.RadialMove(Extend, a));
        }

        /// <summary>The main text (and note) about mid, along angle (turned to read from below or the right).</summary>
        protected void Texts(List<Entity2> ents, Point2 mid, double angle)
        {
            angle = Readable(angle);
            double gap = TxtSize / 3, up = angle + Math.PI / 2;
            var (mainAt, mainAl, noteAt, noteAl) = mTxtPos switch
            {
                Sheaf.EDimTextPos.Below => (mid.RadialMove(-gap, up), ETextAlign.Top, mid.RadialMove(gap, up), ETextAlign.Bottom),
                Sheaf.EDimTextPos.Inline => (mid, ETextAlign.MC, mid.RadialMove(-TxtSize / 2 - gap, up), ETextAlign.Top),
                _ => (mid.RadialMove(gap, up), ETextAlign.Bottom, mid.RadialMove(-gap, up), ETextAlign.Top),
            };
            ents.Add(new E2Text(MainText, mainAt, TxtSize, FontName, angle) { Alignment = mainAl });
            if (NoteText != "") ents.Add(new E2Text(NoteText, noteAt, TxtSize, FontName, angle) { Alignment = noteAl });
        }

        /// <summary>The angle turned by pi if needed so that text along it reads left to right or bottom to top.</summary>
        protected static double Readable(double a)
        {
            a = Geo.NormalizeAngle(a);
            if (a > Math.PI / 2 + 1e-9) a -= Math.PI;
            else if (a <= -Math.PI / 2 + 1e-9) a += Math.PI;
            return a;
        }

        /// <summary>The length of the main text along its baseline.</summary>
        protected double MainTextWidth => VectorFont.Width(MainText) * TxtSize;

        protected const string FontName = "simplex";

        static double Or(double own, double setting) => double.IsNaN(own) ? setting : own;

        static readonly DimSettings sDefault = new();
        string mText;
        double mArrow = double.NaN, mExtend = double.NaN, mOffset = double.NaN, mTxtSize = double.NaN;
        Sheaf.EDimTextPos mTxtPos;
        Block2 mBlock;
        [NonSerialized] (double, double, double, int, int, double)? mBlockFor;
    }
}
