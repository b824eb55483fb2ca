namespace Flux
{
    /// <summary>One flange of a profile: its length (on the mid-plane between the mold points, see Profile) and the bend at
    /// its end to the next flange: angle (degrees, positive turns left, 180 a hem) and inside radius (NaN: the
    /// profile's). The points are on the mid-plane: A/B the mold points at its ends, Ain/Bin the ends of its straight part.</summary>
    [Serializable]
    public class PrSeg
    {
        /// <summary>Where a flange's length is measured to at a bend: the outer or inner virtual sharp, the tangent point
        /// (the straight part only) or, OC, the mid-plane mold point the length is kept in.</summary>
        public enum EDimStyle { Outside, Inside, Tangent, OC }

        public PrSeg(Profile owner, double length, double angle = 0, double radius = double.NaN, int dimStyle = 0, int dir = 1, double deduction = 0)
        {
            Owner = owner;
            Length = length;
            Angle = angle * Math.Sign(dir == 0 ? 1 : dir);
            mRadius = radius;
            DimStyle = dimStyle;
            Deduction = deduction;
        }

        public Profile Owner { get; internal set; }

        /// <summary>The length between the mid-plane mold points.</summary>
        public double Length { get; set; }

        /// <summary>The bend at the end (degrees; + left, - right; 0 at the last flange).</summary>
        public double Angle { get; set; }

        /// <summary>The inside bend radius at the end (the profile's unless set).</summary>
        public double Radius
        {
            get => double.IsNaN(mRadius) ? Owner.Radius : mRadius;
            set => mRadius = double.IsNaN(value) || value.EQ(Owner.Radius) ? double.NaN : value;
        }

        /// <summary>The bend deduction to use at the end instead of the K-factor's (0: from the K-factor).</summary>
        public double Deduction { get; set; }

        /// <summary>Dimension styles at the start (tens) and end (units), EDimStyle values.</summary>
        public int DimStyle { get; set; }

        public int Index => Owner.Segments.IndexOf(this);
        public PrSeg Prev => Index > 0 ? Owner.Segments[Index - 1] : null;
        public PrSeg Next => Index < Owner.Count - 1 ? Owner.Segments[Index + 1] : null;

        public bool NonStdRadius => !double.IsNaN(mRadius);
        public bool NonStdAngle => Next != null && !Math.Abs(Angle).EQ(90);
        public bool Hem => Math.Abs(Angle) >= 180 - 1e-6;

        /// <summary>The angle between this flange and the next (180 - |Angle|, keeping the bend's sign).</summary>
        public double IntAngle => (180 - Math.Abs(Angle)) * (Angle < 0 ? -1 : 1);

        /// <summary>The direction of the flange (degrees).</summary>
        public double Slope => G.Slope;

        public Point2 A => G.A;
        public Point2 B => G.B;
        public Point2 Ain => G.Ain;
        public Point2 Bin => G.Bin;
        /// <summary>The centre of the bend at the end.</summary>
        public Point2 Cen => G.Cen;
        /// <summary>The outer and inner virtual sharps of the bend at the end (mold points for bends over 90 degrees).</summary>
        public Point2 OCP => Sharp(1);
        public Point2 ICP => Sharp(-1);

        /// <summary>What the shown length differs from Length by, from the dimension styles at both ends.</summary>
        public double DimStyleCorrection => Correction(Prev, (EDimStyle) (DimStyle / 10)) + Correction(this, (EDimStyle) (DimStyle % 10));

        /// <summary>The point the shown length is measured to at the start or end (on the surface the style names), and in
        /// aux the construction line to it (none for a free end or the tangent style).</summary>
        public Point2 GetDimPoint(bool start, List<Point2> aux)
        {
            aux.Clear();
            var bend = start ? Prev : this;
            var style = (EDimStyle) (start ? DimStyle / 10 : DimStyle % 10);
            double dir = Slope.D2R(), thk = Owner.Thickness;
            if (bend == null || bend.Next == null)
                return (start ? Ain : Bin).RadialMove(thk / 2, dir + Math.PI / 2);
            int side = style switch { EDimStyle.Outside => 1, EDimStyle.Inside => -1, _ => 0 };
            var sgn = bend.Angle > 0 ? 1 : -1;
            var tangent = (start ? Ain : Bin).RadialMove(side * thk / 2, dir - sgn * Math.PI / 2);
            if (style == EDimStyle.Tangent) return tangent;
            var pt = tangent.RadialMove((start ? -1 : 1) * Correction(bend, style, true), dir);
            aux.Add(tangent);
            aux.Add(pt);
            return pt;
        }

        /// <summary>How far past the straight part the style's measuring point lies at the bend at bend's end.</summary>
        double Correction(PrSeg bend, EDimStyle style, bool fromTangent = false)
        {
            if (bend == null || bend.Next == null) return 0;
            double r = bend.Radius, t = Owner.Thickness, k = Profile.SharpFactor(bend.Angle);
            double at = style switch { EDimStyle.Outside => r + t, EDimStyle.Inside => r, EDimStyle.Tangent => 0, _ => r + t / 2 };
            return fromTangent ? at * k : (at - r - t / 2) * k;
        }

        /// <summary>The outer (+1) or inner (-1) virtual sharp of the bend at the end.</summary>
        Point2 Sharp(int side)
        {
            if (Next == null) return Bin;
            double t = Owner.Thickness, k = Profile.SharpFactor(Angle), dir = Slope.D2R(), sgn = Angle > 0 ? 1 : -1;
            return Bin.RadialMove(side * t / 2, dir - sgn * Math.PI / 2).RadialMove((Radius + t / 2 + side * t / 2) * k, dir);
        }

        Profile.SegGeom G => Owner.Geometry[Index];

        double mRadius;
    }
}
