namespace Flux;

/// <summary>A flat face of the sheet: its shape in its own plane (outline first, then holes) and the transform
/// placing that plane in the model (local z = 0 is the face the sheet stands on, the sheet fills z from 0 to the
/// thickness), with the formings pressed into it.</summary>
public class E3Plane : E3Thick
{
    public E3Plane(IEnumerable<Pline> shape, Matrix3 xfm, double thickness)
    {
        mShape = [.. shape];
        mXfm = xfm;
        Thickness = thickness;
    }

    /// <summary>Outline (counter-clockwise) then holes, in the plane's coordinates.</summary>
    public Pline[] TrueShape
    {
        get => mShape;
        set { mShape = value; ShapeChanged(); }
    }

    /// <summary>From the plane's coordinates to the model's.</summary>
    public Matrix3 Xfm
    {
        get => mXfm;
        set { mXfm = value; ShapeChanged(); }
    }

    /// <summary>From the model's coordinates to the plane's.</summary>
    public Matrix3 InvXfm => mXfm.GetInverse();

    /// <summary>The plane's handle frame in the model: its frame moved to the middle of its outline (origin, axes; Z toward the thickness).</summary>
    public CoordSystem HandleCS => CoordSystem.World * ToHandleCS;
    public Matrix3 ToHandleCS => ToHandle(false);
    /// <summary>The same with its middle on the plane's material (onMaterial: a jaw gripper's hold), else its outline's
    /// box's middle if the outline holds it (a cup gripper's: only its cups need material, and they are checked).</summary>
    public Matrix3 ToHandle(bool onMaterial) => mShape.Length == 0 ? mXfm
        : Matrix3.Translation((Vector3)(Point3)(onMaterial || !mShape[0].QContains(mShape[0].Bound.Midpoint) ? Middle : mShape[0].Bound.Midpoint)) * mXfm;

    /// <summary>The middle of the plane, on it: its outline's box's middle if the plane holds it, else, of the stretches
    /// of the plane on the lines across the box through that middle, the middle nearest to it.</summary>
    Point2 Middle
    {
        get
        {
            var o = mShape[0];
            var m = o.Bound.Midpoint;
            if (Holds(m)) return m;
            IEnumerable<Point2> Stretches(Vector2 v)
            {
                var c = mShape.SelectMany(a => a.GetIntersections(m, m + v, true)).Select(a => a.Item1).OrderBy(a => (a - m).Dot(v)).ToList();
                return c.Zip(c.Skip(1), (a, b) => a.Midpoint(b));
            }
            return Stretches(Vector2.XAxis).Concat(Stretches(new Vector2(0, 1)))
                .Where(Holds).DefaultIfEmpty(m).MinBy(a => a.DistTo(m));
        }
    }

    /// <summary>True if a point (in the plane's coordinates) is on the plane's material: inside its outline, off its holes.</summary>
    public bool Holds(Point2 p) => Holds(mShape, p);
    /// <summary>The same for a shape (outline first, then holes).</summary>
    public static bool Holds(Pline[] shape, Point2 p)
        => shape.Length > 0 && shape[0].Contains(p) == EContainment.Yes && shape.Skip(1).All(a => a.Contains(p) == EContainment.No);

    /// <summary>The thickness as a model vector: from the face the sheet stands on to the other face.</summary>
    public Vector3 ThickVector => (Vector3.ZAxis * mXfm).Normalized() * Thickness;

    /// <summary>True if the plane was turned over (its thickness points against its leeward bend's).</summary>
    public bool IsFlipped { get; set; }

    /// <summary>The area of the outline less the holes.</summary>
    public double Area => OuterArea - mShape.Skip(1).Sum(a => a.Area);

    /// <summary>The area inside the outline.</summary>
    public double OuterArea => mShape.Length == 0 ? 0 : mShape[0].Area;

    public List<Forming> Formings { get; } = [];

    /// <summary>The slab of the outline with the holes filled (for collision checks).</summary>
    public Mesh3 ThickMeshNoHoles => MeshMaker.MakeSlab(mShape.Take(1).ToList(), Thickness, mXfm);

    /// <summary>The plane's slab as a separate mesh (what an STL export of the plane holds).</summary>
    public Mesh3 GetSTLModel() => MeshMaker.MakeSlab(mShape, Thickness, mXfm);

    public void DeleteForming(Forming f)
    {
        if (Formings.Remove(f)) ShapeChanged();
    }

    /// <summary>Takes a forming out and cuts its footprint's outline as a hole.</summary>
    public void ConvertToHole(Forming f)
    {
        if (!Formings.Remove(f)) return;
        var loop = f.Footprint.MaxBy(a => a.Area);
        if (loop != null) TrueShape = [.. mShape, loop.Clone()];
    }

    protected override Mesh3 MakeMesh() => MeshMaker.MakeSlab(mShape, Thickness, mXfm);

    Pline[] mShape;
    Matrix3 mXfm;
}
