namespace Flux
{
    /// <summary>A sheet-metal profile (a section through bent flanges): material, thickness, default inside radius,
    /// K-factor and its flanges (PrSeg). It is laid out from Origin, the first flange's start on the mid-plane, in the
    /// direction StartDir; each flange's length runs between mid-plane mold points (the virtual sharps of bends up to
    /// 90 degrees; for larger bends the point a mid-plane radius past the tangent point).</summary>
    [Serializable]
    public class Profile
    {
        public Profile(string matlName, double thickness)
        {
            MatlName = matlName;
            Thickness = thickness;
            Radius = thickness;
            KFactor = Material.DefaultKFactor;
        }

        public string MatlName { get; set; }
        public double Thickness { get; set; }
        /// <summary>The standard inside bend radius.</summary>
        public double Radius { get; set; }
        public double KFactor { get; set; }
        /// <summary>The length the profile is extruded to when made a part.</summary>
        public double ExtrudeLength { get; set; }

        public Point2 Origin { get; set; }
        /// <summary>The direction of the first flange (radians).</summary>
        public double StartDir { get; set; }

        public List<PrSeg> Segments => mSegments;
        public int Count => Segments.Count;

        public void InsertSeg(int at, PrSeg seg)
        {
            seg.Owner = this;
            Segments.Insert(at, seg);
            Normalize();
        }

        public void RemoveSegAt(int at)
        {
            Segments.RemoveAt(at);
            Normalize();
        }

        /// <summary>Makes the flanges consistent: all owned by this profile, bends within -180..180, none after the last.</summary>
        public void Normalize()
        {
            foreach (var s in Segments)
            {
                s.Owner = this;
                s.Angle = Math.Clamp(s.Angle, -180, 180);
            }
            if (Count > 0) Segments[^1].Angle = 0;
        }

        /// <summary>The index of the flange whose straight part is nearest the point.</summary>
        public int GetClosestSeg(Point2 pt)
        {
            var g = Geometry;
            int best = 0;
            for (int i = 1; i < g.Count; i++)
                if (pt.DistToLineSeg(g[i].Ain, g[i].Bin) < pt.DistToLineSeg(g[best].Ain, g[best].Bin)) best = i;
            return best;
        }

        /// <summary>The mid-plane: straight parts and bend arcs.</summary>
        public Pline Path => Chain(0);

        /// <summary>The section's outline: both surfaces joined at the ends (closed).</summary>
        public Pline Outline
        {
            get
            {
                var outline = Chain(Thickness / 2);
                foreach (var s in Chain(-Thickness / 2).Reverse().Segs) outline.AddSeg(s);
                return outline.Close();
            }
        }

        /// <summary>Moves (turns, mirrors) the profile; a mirror turns every bend the other way.</summary>
        public void XForm(Matrix2 xfm)
        {
            StartDir = xfm.ApplyVec(Vector2.UnitVec(StartDir)).Slope;
            Origin *= xfm;
            if (xfm.Determinant < 0)
                foreach (var s in Segments) s.Angle = -s.Angle;
        }

        public Profile Clone()
        {
            var c = (Profile) MemberwiseClone();
            c.mSegments = [];
            foreach (var s in Segments)
                c.Segments.Add(new PrSeg(c, s.Length, s.Angle, s.NonStdRadius ? s.Radius : double.NaN, s.DimStyle, 1, s.Deduction));
            return c;
        }

        /// <summary>A flange's points on the mid-plane and its direction (degrees).</summary>
        internal readonly record struct SegGeom(Point2 A, Point2 Ain, Point2 Bin, Point2 B, Point2 Cen, double Slope);

        /// <summary>The flanges laid out from Origin.</summary>
        internal List<SegGeom> Geometry
        {
            get
            {
                var list = new List<SegGeom>();
                double dir = StartDir, startSB = 0;
                var pos = Origin;
                for (int i = 0; i < Count; i++)
                {
                    var s = Segments[i];
                    bool bent = i < Count - 1;
                    double rm = s.Radius + Thickness / 2, endSB = bent ? rm * SharpFactor(s.Angle) : 0;
                    var ain = pos.RadialMove(startSB, dir);
                    var bin = pos.RadialMove(s.Length - endSB, dir);
                    double sgn = s.Angle >= 0 ? 1 : -1;
                    var cen = bin.RadialMove(rm, dir + sgn * Math.PI / 2);
                    list.Add(new SegGeom(pos, ain, bin, pos.RadialMove(s.Length, dir), cen, dir.R2D()));
                    if (!bent) break;
                    var nextAin = bin.Rotate(cen, s.Angle.D2R());
                    dir += s.Angle.D2R();
                    startSB = endSB;
                    pos = nextAin.RadialMove(-startSB, dir);
                }
                return list;
            }
        }

        /// <summary>Along a flange, how far the mold point lies past the tangent point per unit of radius.</summary>
        internal static double SharpFactor(double angleDeg)
        {
            double a = Math.Abs(angleDeg);
            return a <= 90 ? Math.Tan(a.D2R() / 2) : 1;
        }

        /// <summary>The mid-plane offset by off to the left.</summary>
        Pline Chain(double off)
        {
            var pl = new Pline();
            var g = Geometry;
            for (int i = 0; i < g.Count; i++)
            {
                double left = g[i].Slope.D2R() + Math.PI / 2;
                Point2 a = g[i].Ain.RadialMove(off, left), b = g[i].Bin.RadialMove(off, left);
                if (!a.EQ(b)) pl.AddSeg(new Segment(a, b));
                else if (pl.Count == 0 && i == g.Count - 1) pl.Add(a);
                if (i == g.Count - 1) break;
                var s = Segments[i];
                var next = g[i + 1].Ain.RadialMove(off, g[i + 1].Slope.D2R() + Math.PI / 2);
                if (!b.EQ(next)) pl.AddSeg(new Segment(b, g[i].Cen, next, s.Angle > 0));
            }
            return pl;
        }

        List<PrSeg> mSegments = [];
    }
}
