namespace Flux
{
    /// <summary>A bend line of a flat drawing: its points (pairs, one pair a straight piece), bend angle (positive up),
    /// inner radius, thickness and K-factor, from which deduction and flat width follow (BendRule); setting either of
    /// those sets the K-factor.</summary>
    [Serializable]
    public class E2Bendline : Entity2
    {
        public enum EKind { None, Bend, Prebend, CurvedNFB, CurvedWithinBend }

        /// <summary>How a bend's place in the bend sequence is shown.</summary>
        public class SeqDisplayInfo
        {
            public int SeqNo;
            public char Suffix;
            public bool Done;
            public override string ToString() => Suffix == 0 ? $"{SeqNo}" : $"{SeqNo}{Suffix}";
        }

        public E2Bendline(IEnumerable<Point2> pts, double angle, double thickness, double radius = double.NaN)
        {
            mPts = pts.ToArray();
            mAngle = angle;
            mThk = thickness;
            mRadius = double.IsNaN(radius) ? thickness : radius;
            mK = Material.DefaultKFactor;
        }

        public Point2[] Pts { get => mPts; set { mPts = value; Redraw(); } }

        public EKind Kind { get; set; } = EKind.Bend;

        /// <summary>Bend angle (radians, 0 = flat, positive = up).</summary>
        public double Angle { get => mAngle; set { mAngle = value; Redraw(); } }

        /// <summary>The angle between the two flanges: pi - |Angle|, keeping the bend's direction.</summary>
        public double InteriorAngle
        {
            get => Math.PI - Math.Abs(mAngle);
            set => Angle = (Math.PI - Math.Abs(value)) * (mAngle < 0 ? -1 : 1);
        }

        /// <summary>The angle a flat bend (hem) is pre-bent to before it is flattened.</summary>
        public double PrebendAngle { get; set; }
        public double IntPrebendAngle { get => Math.PI - Math.Abs(PrebendAngle); set => PrebendAngle = (Math.PI - Math.Abs(value)) * (PrebendAngle < 0 ? -1 : 1); }

        public double Radius { get => mRadius; set { mRadius = value; Redraw(); } }
        public double Thickness { get => mThk; set { mThk = value; Redraw(); } }
        public double KFactor { get => mK; set { mK = value; Redraw(); } }

        public double Deduction
        {
            get => BendRule.Deduction(mAngle, mRadius, mThk, mK);
            set => SetK(BendRule.KFromDeduction(value, mAngle, mRadius, mThk));
        }

        /// <summary>The width of the bend zone in the flat (the bend allowance).</summary>
        public double FlatWidth
        {
            get => BendRule.Allowance(mAngle, mRadius, mThk, mK);
            set => SetK(BendRule.KFromAllowance(value, mAngle, mRadius, mThk));
        }

        /// <summary>A hem: pre-bent to PrebendAngle, then flattened.</summary>
        public bool IsFlatBend
        {
            get => Kind == EKind.Prebend;
            set
            {
                if (value == IsFlatBend) return;
                Kind = value ? EKind.Prebend : EKind.Bend;
                if (value) { PrebendAngle = Math.PI / 4 * (mAngle < 0 ? -1 : 1); Angle = 0; }
                else Angle = PrebendAngle == 0 ? Math.PI / 2 : Math.Sign(PrebendAngle) * Math.PI / 2;
            }
        }

        public bool IsPreBent { get; set; }
        public bool IsPostBent { get; set; }
        public bool IsCoining { get; set; }
        public bool IsDoubleSheet { get; set; }

        /// <summary>A bend can be coined when its radius is no more than the thickness.</summary>
        public bool CanCoin => !IsFlatBend && mRadius <= mThk + 1e-9;

        /// <summary>Gap left between the flanges of a fold (NaN: none set).</summary>
        public double Airgap { get; set; } = double.NaN;
        public string PunchName { get; set; }
        public string DieName { get; set; }

        public short SeqNo { get; set; }
        public SeqDisplayInfo SeqDisplay { get; set; }

        /// <summary>True if both bends can be made in one stroke: same angle and radius, on one line.</summary>
        public bool CanGroupWith(E2Bendline other)
        {
            if (other == this || Math.Abs(mAngle - other.mAngle) > 1e-6 || Math.Abs(mRadius - other.mRadius) > 1e-6) return false;
            Point2 a = mPts[0], b = mPts[^1];
            double len = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            if (len < 1e-9) return false;
            return other.mPts.All(p => Math.Abs((b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X)) / len < 1e-4);
        }

        /// <summary>From a point on the bend line, the flat distance to the part outline on each side (99999 if none:
        /// tH on the left, bH on the right) and the flange length each gives when bent (to the virtual sharp).</summary>
        public void GetFlangeSizes(Point2 at, out double tH, out double bH, out double tL, out double bL)
        {
            double dir = mPts[0].AngleTo(mPts[^1]);
            tH = RayToOutline(at, dir + Math.PI / 2);
            bH = RayToOutline(at, dir - Math.PI / 2);
            double add = BendRule.Setback(mAngle, mRadius, mThk) - FlatWidth / 2;
            tL = tH < 99999 ? tH + add : 99999;
            bL = bH < 99999 ? bH + add : 99999;
        }

        public override Bound2 Bound
            => new(mPts.Min(a => a.X), mPts.Min(a => a.Y), mPts.Max(a => a.X), mPts.Max(a => a.Y));

        public override double DistTo(Point2 pt)
        {
            double d = double.MaxValue;
            for (int i = 0; i + 1 < mPts.Length; i += 2)
                d = Math.Min(d, Geom2.DistToLineSeg(pt, mPts[i], mPts[i + 1]));
            return d;
        }

        public override void XForm(Matrix2 xfm) => Pts = mPts.Select(a => a * xfm).ToArray();

        protected override void CopyDeep() => mPts = (Point2[]) mPts.Clone();

        void SetK(double k) { if (!double.IsNaN(k)) KFactor = k; }

        /// <summary>The flat distance along a ray to the part's edge (99999 if none): its nearest crossing, or (far) its
        /// farthest, the one a finger coming from behind meets first</summary>
        internal double RayToOutline(Point2 from, double angle, bool far = false)
        {
            double best = 99999;
            if (Dwg == null) return best;
            foreach (var pl in Dwg.E2PlinesStd.Select(a => a.Pline).Where(a => !a.IsClosed).Concat(Dwg.OuterPlinesStd))   // the part's edge (its lines, its outer contours): holes are no outline of the flange
                foreach (var s in pl.Segs)
                    if (Geom2.RayHit(from, angle, s) is var t && t < 99999) best = far && best < 99999 ? Math.Max(best, t) : Math.Min(best, t);
            return best;
        }

        Point2[] mPts;
        double mAngle, mRadius, mThk, mK;
    }
}
