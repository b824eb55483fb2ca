namespace Flux
{
    /// <summary>A placed block: its entities drawn moved to Pt, scaled by XScale/YScale and turned by Angle about the block's base point.</summary>
    [Serializable]
    public class E2Insert : Entity2
    {
        public E2Insert(Block2 block, Point2 pt) => (Block, mPt) = (block, pt);

        public Block2 Block { get; set; }
        public string BlockName => Block?.Name;

        public Point2 Pt { get => mPt; set { mPt = value; Redraw(); } }
        public double Angle { get => mAngle; set { mAngle = value; Redraw(); } }
        public double XScale { get => mXScale; set { mXScale = value; Redraw(); } }
        public double YScale { get => mYScale; set { mYScale = value; Redraw(); } }

        /// <summary>True if the block's entities keep their own layers (else they take the insert's layer).</summary>
        public bool IgnoreInsertLayer { get; set; }

        /// <summary>Block coordinates to drawing coordinates.</summary>
        public Matrix2 Xfm
            => Matrix2.Translation(-Block.BasePt.X, -Block.BasePt.Y) * Matrix2.Scaling(Point2.Zero, mXScale, mYScale)
               * Matrix2.Rotation(mAngle) * Matrix2.Translation(mPt.X, mPt.Y);

        /// <summary>The block's entities as placed by this insert (copies, outside any drawing).</summary>
        public List<Entity2> GetPlaced()
        {
            var xfm = Xfm;
            var list = new List<Entity2>();
            foreach (var e in Block.Entities)
            {
                var c = e.Clone();
                c.XForm(xfm);
                if (!IgnoreInsertLayer || c.Layer == null) c.Layer = Layer;
                list.Add(c);
            }
            return list;
        }

        /// <summary>Replaces this insert in its drawing by the block's placed entities.</summary>
        public void Explode()
        {
            var dwg = Dwg;
            if (dwg == null) return;
            int i = dwg.Entities.IndexOf(this);
            dwg.Entities.Remove(this);
            foreach (var e in GetPlaced())
                dwg.Entities.Insert(i++, e);
        }

        public override Bound2 Bound => Drawing2.Union(GetPlaced());
        public override double DistTo(Point2 pt) => GetPlaced().Select(a => a.DistTo(pt)).DefaultIfEmpty(mPt.DistTo(pt)).Min();

        /// <summary>Moves the insert point and adds the transform's rotation and scale to the insert's.</summary>
        public override void XForm(Matrix2 xfm)
        {
            var o = mPt * xfm;
            var v = (mPt.RadialMove(1, mAngle) * xfm) - o;
            var w = (mPt.RadialMove(1, mAngle + Math.PI / 2) * xfm) - o;
            mAngle = Math.Atan2(v.Y, v.X);
            double sx = Math.Sqrt(v.X * v.X + v.Y * v.Y), sy = Math.Sqrt(w.X * w.X + w.Y * w.Y);
            bool mirrored = v.X * w.Y - v.Y * w.X < 0;
            mXScale *= sx;
            mYScale *= mirrored ? -sy : sy;
            Pt = o;
        }

        protected override void CopyDeep() { }

        Point2 mPt;
        double mAngle, mXScale = 1, mYScale = 1;
    }
}
