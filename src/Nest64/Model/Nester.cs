using Clipper2Lib;

namespace Flux
{
    /// <summary>Bottom-left fill of one sheet: each part goes, at the first of its allowed angles that fits best, to
    /// the place nearest the start corner (along X first, then Y) where its outline grown by half the part gap stays
    /// inside the nest region grown by half the gap (so the outline keeps the margin) and overlaps no part placed
    /// before. The places tried line the part's extent up with the region's edges and the other parts' extents.</summary>
    public class Nester
    {
        public Nester(Layout lay, ECorner corner = ECorner.BL, bool inHoles = false)
        {
            mLay = lay;
            mCorner = corner;
            mInHoles = inHoles;
            mRegion = new Bound2(lay.SheetNestRegion);
            mRegionPaths = lay.IsRectangleSheet ? null : PlineBoolean.ToPaths(lay.SheetNestRegion);
            foreach (var c in lay.Children)
                AddObstacle(c.HalfGapOutline.Xform(c.Xfm));
        }

        /// <summary>The four right angles</summary>
        public static readonly double[] AnyAngle = [0, Math.PI / 2, Math.PI, 3 * Math.PI / 2];

        /// <summary>The angles a rotation constraint allows (see NestPart.ERotationConstraints)</summary>
        public static double[] Angles(NestPart.ERotationConstraints rot) => rot switch
        {
            NestPart.ERotationConstraints.A90 => [0, Math.PI / 2],
            NestPart.ERotationConstraints.A180 => [0, Math.PI],
            NestPart.ERotationConstraints.A360 => [0],
            NestPart.ERotationConstraints.A90E180 => [Math.PI / 2, 3 * Math.PI / 2],
            NestPart.ERotationConstraints.A90E360 => [Math.PI / 2],
            _ => AnyAngle,
        };

        /// <summary>Of the angles, those that lay the part's longer side along the sheet's length (X), across the
        /// table's slats; all of them if none does</summary>
        public static double[] AcrossSlats(IStepCollection tech, double[] angles)
        {
            var outline = tech.NestOutline.OriginalOutline;
            var along = angles.Where(a => outline.Xform(Matrix2.Rotation(a)).ExactBound is var b && b.Width >= b.Height - 1e-6).ToArray();
            return along.Length > 0 ? along : angles;
        }

        /// <summary>The direction of a grain after turning by angle (None if not by a right angle)</summary>
        public static EGrain Turned(EGrain g, double angle)
        {
            if (g == EGrain.None) return g;
            double q = angle / (Math.PI / 2);
            int n = (int)Math.Round(q);
            if (Math.Abs(q - n) > 1e-6) return EGrain.None;
            return (n & 1) == 0 ? g : g == EGrain.Horizontal ? EGrain.Vertical : EGrain.Horizontal;
        }

        /// <summary>The best place for the technology, or null if it fits nowhere. With a grain the part is only turned so
        /// that its grain runs along the sheet's.</summary>
        public FlatArranger.Placement Find(IStepCollection tech, IEnumerable<double> angles, EGrain grain, double gap = -1)
        {
            var no = OutlineOf(tech, gap);
            double half = no.PartGap / 2;
            var region = mRegion.InflatedL(half);
            var inside = region.InflatedL(1e-6);
            FlatArranger.Placement best = null;
            (double, double) bestKey = (double.MaxValue, double.MaxValue);
            foreach (var ang in angles)
            {   if (grain != EGrain.None && mLay.SheetGrain != EGrain.None && Turned(grain, ang) != mLay.SheetGrain)
                    continue;
                var rot = Matrix2.Rotation(ang);
                var paths = no.HalfBridgeOutline.Xform(rot).Paths;
                var ob = no.OriginalOutline.Xform(rot).ExactBound.InflatedL(half);     // exact, unlike the flattened grown outline
                if (ob.IsEmpty || ob.Width > region.Width || ob.Height > region.Height)
                    continue;
                var xs = new List<double> { region.XMin - ob.XMin, region.XMax - ob.XMax };
                var ys = new List<double> { region.YMin - ob.YMin, region.YMax - ob.YMax };
                foreach (var b in mBounds)
                {   xs.Add(b.XMax - ob.XMin); xs.Add(b.XMin - ob.XMax);
                    ys.Add(b.YMax - ob.YMin); ys.Add(b.YMin - ob.YMax);
                }
                foreach (var h in mHoles)                                       // inside the holes of placed parts
                {   xs.Add(h.XMin - ob.XMin); xs.Add(h.XMax - ob.XMax);
                    ys.Add(h.YMin - ob.YMin); ys.Add(h.YMax - ob.YMax);
                }
                int sx = mCorner is ECorner.BL or ECorner.TL ? 1 : -1, sy = mCorner is ECorner.BL or ECorner.BR ? 1 : -1;
                foreach (var dx in xs.Distinct().OrderBy(a => sx * a))
                    foreach (var dy in ys.Distinct().OrderBy(a => sy * a))
                    {   var key = (sx * (ob.XMin + dx), sy * (ob.YMin + dy));
                        if (key.CompareTo(bestKey) >= 0)
                            break;
                        var pb = ob.Translated(dx, dy);
                        if (!inside.Contains(pb) || !Fits(pb, paths, dx, dy, half))
                            continue;
                        bestKey = key;
                        best = new FlatArranger.Placement(tech, new Point2(dx, dy), ang, false) { Grain = grain };
                    }
            }
            return best;
        }

        /// <summary>Finds the place and keeps it taken (the placement is not added to the layout)</summary>
        public FlatArranger.Placement Place(IStepCollection tech, IEnumerable<double> angles, EGrain grain, double gap = -1)
        {
            var p = Find(tech, angles, grain, gap);
            if (p != null)
                AddObstacle(LessHoles(OutlineOf(tech, gap), tech).Xform(p.Xfm));
            return p;
        }

        /// <summary>The outline grown by half the gap, less the technology's holes shrunk by half the gap</summary>
        public static Outline LessHoles(NestOutline no, IStepCollection tech)
        {
            var outer = tech is FlatArranger ? [] : tech.Dwg.OuterPlinesStd.ToList();
            var holes = tech is FlatArranger ? [] : tech.Dwg.E2PlinesStd.Select(a => a.Pline).Where(a => a.IsClosed && !outer.Contains(a)).ToList();
            return holes.Count == 0 ? no.HalfBridgeOutline : new(no.HalfBridgeOutline.Plines,
                PlineBoolean.FromPaths(Clipper.InflatePaths(PlineBoolean.ToPaths(holes), -no.PartGap / 2, JoinType.Round, EndType.Polygon, 2, 6)));
        }

        /// <summary>The technology's nest outline, with the gap given when not negative</summary>
        NestOutline OutlineOf(IStepCollection tech, double gap)
        {
            if (gap < 0) return tech.NestOutline;
            if (!mOutlines.TryGetValue((tech, gap), out var no))
                mOutlines[(tech, gap)] = no = new NestOutline(tech.NestOutline.OriginalOutline.Plines, gap, tech.NestOutline.Kerf);
            return no;
        }
        readonly Dictionary<(IStepCollection, double), NestOutline> mOutlines = [];

        bool Fits(Bound2 pb, PathsD paths, double dx, double dy, double half)
        {
            PathsD moved = null;
            for (int i = 0; i < mBounds.Count; i++)
            {   var b = mBounds[i];
                if (b.XMax <= pb.XMin + 1e-6 || b.XMin >= pb.XMax - 1e-6 || b.YMax <= pb.YMin + 1e-6 || b.YMin >= pb.YMax - 1e-6)
                    continue;
                moved ??= Clipper.TranslatePaths(paths, dx, dy);
                if (Clipper.Area(Clipper.Intersect(moved, mPaths[i], FillRule.NonZero, 6)) > 1e-4)
                    return false;
            }
            if (mRegionPaths != null)
            {   moved ??= Clipper.TranslatePaths(paths, dx, dy);
                var grown = Clipper.InflatePaths(mRegionPaths, half + 1e-6, JoinType.Miter, EndType.Polygon, 2, 6);
                if (Clipper.Area(Clipper.Difference(moved, grown, FillRule.NonZero, 6)) > 1e-4)
                    return false;
            }
            return true;
        }

        void AddObstacle(Outline o)
        {
            mBounds.Add(o.ExactBound);
            mPaths.Add(mInHoles ? o.Paths : new Outline(o.Plines).Paths);
            if (mInHoles)
                mHoles.AddRange(o.Holes.Select(a => a.ExactBound));
        }

        readonly Layout mLay;
        readonly ECorner mCorner;
        readonly bool mInHoles;
        readonly List<Bound2> mHoles = [];
        readonly Bound2 mRegion;
        readonly PathsD mRegionPaths;
        readonly List<Bound2> mBounds = [];
        readonly List<PathsD> mPaths = [];
    }
}
