namespace Flux;

/// <summary>A parametric surface of a solid's face: evaluation and normal at (u, v), the (u, v) of a point on it,
/// and the contours trimming it (the first the outer one). Its tessellation is made when first asked for.</summary>
public abstract class Surface
{
    /// <summary>The point at (u, v).</summary>
    public abstract Point3 Eval(double u, double v);

    /// <summary>The unit normal at (u, v), pointing out of the solid.</summary>
    public abstract Vector3 EvalNormal(double u, double v);

    /// <summary>The (u, v) of the surface point nearest <paramref name="pt"/>.</summary>
    public abstract Point2 GetUV(Point3 pt);

    /// <summary>The trimming contours in model space (outer first after <see cref="LoftTrimmingCurves"/>).</summary>
    public List<Contour3> Trims { get; } = [];
    public IEnumerable<Contour3> XYZTrims => Trims;

    /// <summary>The trimming contours in the (u, v) space as the source gave them (X = u, Y = v).</summary>
    public List<Contour3> UVCurves { get; } = [];

    /// <summary>Puts the biggest trimming contour first.</summary>
    public void LoftTrimmingCurves()
    {
        var sorted = Trims.OrderByDescending(c => new Bound3(c.Curves.SelectMany(a => a.Discretize(8))).Size.Length).ToList();
        Trims.Clear();
        Trims.AddRange(sorted);
    }

    /// <summary>The tessellation (made again after set to null).</summary>
    public Mesh3 Mesh3 { get => mMesh ??= Tessellate(); set => mMesh = value; }

    /// <summary>The tessellation of the face with the sheet thickness (null until a thickness view makes it).</summary>
    public Mesh3 HMesh { get; set; }

    /// <summary>A grid over the (u, v) range the trims cover.</summary>
    protected virtual Mesh3 Tessellate()
    {
        var uv = new List<Point2>();
        foreach (var loop in Trims.Select(c => c.Curves.SelectMany(a => a.Discretize(8)).Select(GetUV).ToList()))
        {
            if (this is Cylinder or Cone && loop.Count > 0)
            {   // u is an angle: unwrapped along the contour, the contour turned next to the ones before
                for (int i = 1; i < loop.Count; i++) loop[i] = new(loop[i].X - Turns(loop[i].X - loop[i - 1].X), loop[i].Y);
                double k = uv.Count == 0 ? 0 : Turns(loop.Average(p => p.X) - uv.Average(p => p.X));
                loop.ForEach(p => uv.Add(new(p.X - k, p.Y)));
            }
            else uv.AddRange(loop);
        }
        var b = uv.Count > 0 ? new Bound2(uv) : DefaultDomain;
        const int n = 16;
        var pts = new List<Point3>();
        for (int i = 0; i <= n; i++)
            for (int j = 0; j <= n; j++)
            {
                pts.Add(Eval(b.XMin + b.Width * i / n, b.YMin + b.Height * j / n));
                pts.Add(Eval(b.XMin + b.Width * (i + 1) / n, b.YMin + b.Height * j / n));
            }
        var mesh = new Mesh3();
        for (int i = 0; i < n; i++)
        {
            var strip = Mesh3.MakeFenceWall(pts.Skip(i * 2 * (n + 1)).Take(2 * (n + 1)).ToList());
            int b0 = mesh.Pts.Count;
            mesh.Pts.AddRange(strip.Pts);
            mesh.Tris.AddRange(strip.Tris.Select(a => a + b0));
        }
        return mesh;
    }

    static double Turns(double du) => 2 * Math.PI * Math.Round(du / (2 * Math.PI));

    /// <summary>The (u, v) range shown when no trim says otherwise.</summary>
    protected abstract Bound2 DefaultDomain { get; }

    Mesh3 mMesh;
}

/// <summary>A flat face: (u, v) are coordinates in the frame <see cref="CS"/>.</summary>
public class Plane(CoordSystem cs) : Surface
{
    public CoordSystem CS { get; } = cs;
    public Vector3 Normal => CS.VecZ;
    public Point3 PtOnFace => CS.Org;

    public override Point3 Eval(double u, double v) => CS.Org + CS.VecX * u + CS.VecY * v;
    public override Vector3 EvalNormal(double u, double v) => CS.VecZ;
    public override Point2 GetUV(Point3 pt) => new((pt - CS.Org).Dot(CS.VecX), (pt - CS.Org).Dot(CS.VecY));
    protected override Bound2 DefaultDomain => new(-50, -50, 50, 50);

    /// <summary>The trims as outline and holes in (u, v), triangulated.</summary>
    protected override Mesh3 Tessellate()
    {
        if (Trims.Count == 0) return base.Tessellate();
        var loops = Trims.Select(c => new Pline(c.Curves.SelectMany(a => a.Discretize(8).Skip(1)).Select(GetUV)).Close()).ToList();
        var flat = new List<Point2>();
        var tris = MeshMaker.Triangulate(loops, flat);
        var mesh = new Mesh3();
        mesh.Pts.AddRange(flat.Select(p => Eval(p.X, p.Y)));
        mesh.Tris.AddRange(tris);
        return mesh;
    }
}

/// <summary>A cylinder about the Z axis of <see cref="CS"/>: u the angle from X, v the height from the origin.</summary>
public class Cylinder(CoordSystem cs, double radius, double height) : Surface
{
    public CoordSystem CS { get; } = cs;
    public double Radius { get; } = radius;
    public double Height { get; } = height;

    public override Point3 Eval(double u, double v) => CS.Org + Radial(u) * Radius + CS.VecZ * v;
    public override Vector3 EvalNormal(double u, double v) => Radial(u);
    public override Point2 GetUV(Point3 pt)
    {
        var d = pt - CS.Org;
        return new(Math.Atan2(d.Dot(CS.VecY), d.Dot(CS.VecX)), d.Dot(CS.VecZ));
    }
    protected override Bound2 DefaultDomain => new(0, 0, 2 * Math.PI, Height);

    internal Vector3 Radial(double u) => CS.VecX * Math.Cos(u) + CS.VecY * Math.Sin(u);
}

/// <summary>A cone about the Z axis of <see cref="CS"/>: radius <see cref="Radius"/> at v = 0, widening by the half
/// angle as v (the height) grows; u the angle from X.</summary>
public class Cone(CoordSystem cs, double radius, double halfAngle, double height) : Surface
{
    public CoordSystem CS { get; } = cs;
    public double Radius { get; } = radius;
    public double HalfAngle { get; } = halfAngle;
    public double Height { get; } = height;

    public override Point3 Eval(double u, double v) => CS.Org + Radial(u) * (Radius + v * Math.Tan(HalfAngle)) + CS.VecZ * v;
    public override Vector3 EvalNormal(double u, double v) => (Radial(u) * Math.Cos(HalfAngle) - CS.VecZ * Math.Sin(HalfAngle)).Normalized();
    public override Point2 GetUV(Point3 pt)
    {
        var d = pt - CS.Org;
        double u = Math.Atan2(d.Dot(CS.VecY), d.Dot(CS.VecX));
        // the nearest point of the generating line through u
        var a = Eval(u, 0);
        var dir = (Eval(u, 1) - a).Normalized();
        double s = (pt - a).Dot(dir);
        return new(u, s * Math.Cos(HalfAngle));
    }
    protected override Bound2 DefaultDomain => new(0, 0, 2 * Math.PI, Height);

    Vector3 Radial(double u) => CS.VecX * Math.Cos(u) + CS.VecY * Math.Sin(u);
}
