using Geo3D;

namespace Flux.Tests;

public class Geo3Tests
{
    /// <summary>
    /// Points are compared with their own EQ tolerance. Vectors are compared by the length of their
    /// difference, so the check does not depend on direction.
    /// </summary>
    static void Near(Point3 exp, Point3 act, double eps = 1e-9) => Assert.True(exp.EQ(act, eps), $"expected {exp}, got {act}");
    static void Near(Vector3 exp, Vector3 act, double eps = 1e-9) => Assert.True((exp - act).Length < eps, $"expected {exp}, got {act}");

    [Fact]
    public void Rotations_AreRightHanded_AndComposeLeftToRight()
    {
        // Vectors are rows multiplied on the left of the matrix, and turns are right-handed. +90°
        // about Z takes X to Y, about X takes Y to Z, and about Y takes Z to X.
        Near(Vector3.YAxis, Vector3.XAxis * Matrix3.Rotation(EAxis.Z, Math.PI / 2));
        Near(Vector3.ZAxis, Vector3.YAxis * Matrix3.Rotation(EAxis.X, Math.PI / 2));
        Near(Vector3.XAxis, Vector3.ZAxis * Matrix3.Rotation(EAxis.Y, Math.PI / 2));
        // A general axis agrees with the coordinate-axis form
        Near(Vector3.XAxis.Rotate(EAxis.Y, 0.7), Vector3.XAxis * Matrix3.Rotation(Vector3.YAxis * 3, 0.7));
        // 120 degrees about the (1,1,1) diagonal cycles the axes
        Near(Vector3.YAxis, Vector3.XAxis * Matrix3.Rotation(new Vector3(1, 1, 1), 2 * Math.PI / 3));

        // Rotate first, then translate
        var m = Matrix3.Rotation(EAxis.Z, Math.PI / 2) * Matrix3.Translation(new Vector3(10, 0, 0));
        // The left factor of a product acts first. (1,0,0) turns to (0,1,0) and then moves to
        // (10,1,0). The other order would give (0,11,0).
        Near(new Point3(10, 1, 0), new Point3(1, 0, 0) * m);
        // Vectors ignore the translation
        Near(Vector3.YAxis, Vector3.XAxis * m);
    }

    [Fact]
    public void RotationAboutAnOffsetAxis_KeepsTheAxisFixed()
    {
        Point3 a = new(1, 2, 3), b = new(4, -1, 5);
        // This overload turns about the line through two points, so a and every point on that line
        // must stay put.
        var m = Matrix3.Rotation(a, b, 1.1);
        Near(a, a * m);
        Near(a.Along(2.5, b), a.Along(2.5, b) * m);
        Point3 p = new(7, 7, -2);
        Point3 q = p * m;
        // Distance to the axis is kept and the turn angle about it is the one asked for
        var axis = (b - a).Normalized();
        // r0 and r1 are the parts of p - a and q - a at right angles to the axis. Only those parts
        // change under the turn.
        Vector3 r0 = (p - a) - axis * (p - a).Dot(axis), r1 = (q - a) - axis * (q - a).Dot(axis);
        Assert.Equal(r0.Length, r1.Length, 9);
        // (r0 * r1) is the cross product. Dotting it with the axis gives the signed sine, so 1.1
        // is the right-handed turn about the direction from a to b.
        Assert.Equal(1.1, Math.Atan2((r0 * r1).Dot(axis), r0.Dot(r1)), 9);
        // Same as the point-and-direction form
        Near(q, p * Matrix3.Rotation(a, b - a, 1.1));
    }

    [Fact]
    public void Inverse_UndoesTheTransform()
    {
        // Rotation, translation and an unequal scale together, so the inverse cannot be just a
        // transpose.
        var m = Matrix3.Rotation(new Vector3(1, -2, 0.5), 0.8) * Matrix3.Translation(new Vector3(3, -4, 5))
              * new Matrix3(2, 0, 0, 0, 1, 0, 0, 0, 0.5, 0, 0, 0);   // non-uniform scale too
        var inv = m.GetInverse();
        // Both orders are checked, so the result must be a two-sided inverse.
        Assert.True((m * inv).IsIdentity);
        Assert.True((inv * m).IsIdentity);
        Point3 p = new(-3, 8, 2);
        Near(p, p * m * inv);
        // A zero third diagonal entry makes the matrix singular. GetInverse throws here rather
        // than returning a matrix.
        Assert.Throws<InvalidOperationException>(() => new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0).GetInverse());
    }

    [Fact]
    public void CoordSystem_IsOrthonormal_AndMatchesItsMatrices()
    {
        // vecX (0,2,0) is normalised to Y. vecY (-1,1,0) loses its part along X and becomes -X. Z
        // = Y × (-X) = +Z.
        var cs = new CoordSystem(new Point3(5, 0, 1), new Vector3(0, 2, 0), new Vector3(-1, 1, 0));
        Near(Vector3.YAxis, cs.VecX);
        Near(-Vector3.XAxis, cs.VecY);              // the in-plane part of vecY, on its side
        Near(Vector3.ZAxis, cs.VecZ);

        Matrix3.ToAndFrom(cs, out var to, out var from);
        // The local point (2,0,3) maps to (5,0,1) + 2·(0,1,0) + 3·(0,0,1) = (5,2,4).
        Near(cs.Org + cs.VecX * 2 + cs.VecZ * 3, new Point3(2, 0, 3) * to);
        Near(new Point3(2, 0, 3), (cs.Org + cs.VecX * 2 + cs.VecZ * 3) * from);
        // Flatten keeps only the local X and Y, here 2 along VecX and 7 along VecY.
        var p2 = from.Flatten(cs.Org + cs.VecX * 2 + cs.VecY * 7);
        Assert.Equal((2.0, 7.0), (p2.X, p2.Y));

        // The world frame taken through To(cs) is cs, and back through ToCS
        var w = CoordSystem.World * to;
        Near(cs.Org, w.Org); Near(cs.VecX, w.VecX); Near(cs.VecY, w.VecY);
        Near(cs.VecZ, to.ToCS().VecZ);

        // Setting X keeps Z and re-squares Y
        var tilted = new CoordSystem(Point3.Zero, Vector3.XAxis, new Vector3(0, 1, 1));
        var z = tilted.VecZ;
        // (1,1,0) is not at right angles to the kept Z (0,-1,1)/√2, since their dot product is -1.
        // The check below therefore needs the stored X to be bent into Z's plane, giving the
        // direction (1, 0.5, 0.5).
        tilted.VecX = new Vector3(1, 1, 0);
        Near(z, tilted.VecZ);
        Assert.Equal(0, tilted.VecX.Dot(tilted.VecY), 9);
        Assert.Equal(0, tilted.VecX.Dot(z), 9);
    }

    [Fact]
    public void Planes_Snap_Distance_AndLineCrossing()
    {
        // The points are taken in counter-clockwise order seen from +Z, which gives the normal +Z.
        var pl = new PlaneDef(new Point3(0, 0, 2), new Point3(1, 0, 2), new Point3(0, 1, 2));
        Near(Vector3.ZAxis, pl.Normal);
        // The result is 3 even though the point lies on the side opposite the normal, so Dist is
        // not the signed offset along Normal.
        Assert.Equal(3, pl.Dist(new Point3(4, 4, -1)), 9);
        Near(new Point3(4, 4, 2), new Point3(4, 4, -1).SnapToPlane(pl));
        // The segment ends at z = 1. The plane at z = 2 is met at twice its length, at (1,2,2).
        Near(new Point3(1, 2, 2), pl.Intersect(new Point3(0, 0, 0), new Point3(0.5, 1, 1)));  // extended past b
        // A line parallel to the plane gives a nil point, not an exception.
        Assert.True(pl.Intersect(new Point3(0, 0, 0), new Point3(1, 0, 0)).IsNil);
    }

    [Fact]
    public void PlanePlaneIntersection_LiesOnBoth_OrNullWhenParallel()
    {
        var p1 = new PlaneDef(new Point3(0, 0, 2), new Vector3(0, 0, 1));
        // This plane is x + z = -1. Together with z = 2 the line is x = -3, and its direction is
        // (0,0,1) × (1,0,1) = (0,1,0).
        var p2 = new PlaneDef(new Point3(3, 9, -4), new Vector3(1, 0, 1));   // 45 degrees to p1
        var line = p1.Intersect(p2);
        Assert.NotNull(line);
        foreach (var pt in new[] { line.Start, line.End, line.Start.Along(-40, line.End) }) {
            Assert.True(p1.Dist(pt) < 1e-9);
            Assert.True(p2.Dist(pt) < 1e-9);
        }
        Near(new Vector3(0, 1, 0), (line.End - line.Start).Normalized());
        Near(new Point3(-3, 0, 2), line.Start);     // z = 2 and x + z = -1, nearest the origin
        // An opposite, unnormalised normal still counts as parallel, and the result is null.
        Assert.Null(p1.Intersect(new PlaneDef(new Point3(5, 5, 7), new Vector3(0, 0, -3))));
    }

    [Fact]
    public void ClosestPointsOfTwoLines()
    {
        // The closest point (2,0,0) lies beyond the first line's second point, so the lines are
        // taken as infinite.
        Assert.True(Geo.GetLineLineDist(new Point3(-5, 0, 0), new Point3(-4, 0, 0), new Point3(2, -1, 5), new Point3(2, 1, 5),
                    out Point3 a, out Point3 b));
        Near(new Point3(2, 0, 0), a);
        Near(new Point3(2, 0, 5), b);

        // Skew in general: the joining segment is perpendicular to both lines
        Point3 p = new(1, 2, 3), q = new(4, 0, 1), r = new(-2, 5, 0), s = new(0, 1, 7);
        Assert.True(Geo.GetLineLineDist(p, q, r, s, out a, out b));
        Assert.Equal(0, (b - a).Dot(q - p), 9);
        Assert.Equal(0, (b - a).Dot(s - r), 9);

        // Parallel: false, and the ref form leaves its outputs alone
        Point3 keep = new(9, 9, 9), keep2 = keep;
        // The directions (1,1,0) and (2,2,0) are parallel. Without a unique answer the method
        // returns false.
        Assert.False(Geo.GetLineLineDist(Point3.Zero, new Point3(1, 1, 0), new Point3(0, 3, 0), new Point3(2, 5, 0), ref keep, ref keep2));
        Near(new Point3(9, 9, 9), keep);
    }

    [Fact]
    public void ArcThroughPoints()
    {
        // Quarter circle of radius 5 about (1,1,1) in a plane tilted about X, swept through a point at 60 degrees
        var cs = new CoordSystem(new Point3(1, 1, 1), Vector3.XAxis, new Vector3(0, 1, 1));
        Point3 At(double deg) => cs.Org + (cs.VecX * Math.Cos(deg * Math.PI / 180) + cs.VecY * Math.Sin(deg * Math.PI / 180)) * 5;
        // All four points lie on the one circle of radius 5 about cs.Org.
        var arc = new Arc3(At(0), At(45), At(60), At(90));
        Near(cs.Org, arc.Center);
        Assert.Equal(5, arc.Radius, 9);
        var pts = arc.Discretize();
        Near(At(0), pts[0]);
        Near(At(90), pts[^1]);
        Assert.All(pts, p => Assert.Equal(5, p.DistTo(cs.Org), 9));
        Assert.Contains(pts, p => p.EQ(At(45), 1e-9));

        // The long way round (clockwise, through 180) to the same end
        var big = new Arc3(At(0), At(225), At(157.5), At(90)).Discretize();
        // A 270° sweep against 90° uses the same step, so n points become 3·(n-1)+1.
        Assert.Equal(3 * (pts.Length - 1) + 1, big.Length);     // three times the sweep
        Assert.Contains(big, p => p.EQ(At(180), 1e-9));
        // The looser tolerance makes sure the long way does not pass anywhere near 45°.
        Assert.DoesNotContain(big, p => p.EQ(At(45), 1e-6));

        // End equal to start: the full circle
        var full = new Arc3(At(0), At(120), At(240), At(0)).Discretize();
        Near(full[0], full[^1]);
        Assert.Contains(full, p => p.EQ(At(300), 1e-9));
        // Collinear points define no circle, and the constructor throws.
        Assert.Throws<ArgumentException>(() => new Arc3(Point3.Zero, new Point3(1, 0, 0), new Point3(2, 0, 0), Point3.Zero));
    }

    [Fact]
    public void DRange_Subtract_SplitsAndTrims()
    {
        var list = new List<DRange> { new(0, 10), new(20, 30) };
        // (0,10) less (4,6) leaves (0,4) and (6,10). (20,30) less (25,40) leaves (20,25). (10,20)
        // overlaps nothing.
        DRange.Subtract(list, new DRange(4, 6));       // splits the first
        DRange.Subtract(list, new DRange(25, 40));     // trims the second
        DRange.Subtract(list, new DRange(10, 20));     // touches only: no change
        Assert.Equal(new DRange[] { new(0, 4), new(6, 10), new(20, 25) }, list);
        // DRange over a list spans from its lowest to its highest end, here 0 to 25, not the
        // summed lengths of 13.
        Assert.Equal(25, new DRange(list).Length);
    }
}
