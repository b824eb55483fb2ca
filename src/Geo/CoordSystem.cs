namespace Geo3D;

/// <summary>A right-handed orthonormal frame: an origin and three unit axes.</summary>
public struct CoordSystem
{
    Vector3 mVecX, mVecY, mVecZ;

    /// <summary>The origin.</summary>
    public Point3 Org;

    /// <summary>Frame at org with the world axes.</summary>
    public CoordSystem(Point3 org) : this(org, Vector3.XAxis, Vector3.YAxis) { }

    /// <summary>Frame at org with X along vecX and Y in the plane of vecX and vecY (on vecY's side).</summary>
    public CoordSystem(Point3 org, Vector3 vecX, Vector3 vecY)
    {
        Org = org;
        mVecX = vecX.Normalized();
        mVecZ = (vecX * vecY).Normalized();
        if (mVecX.IsZero || mVecZ.IsZero) throw new ArgumentException("CoordSystem axes are zero or parallel");
        mVecY = mVecZ * mVecX;
    }

    /// <summary>Frame at org with X towards ptX and Y towards the side of ptY.</summary>
    public CoordSystem(Point3 org, Point3 ptX, Point3 ptY) : this(org, ptX - org, ptY - org) { }

    /// <summary>The world frame.</summary>
    public static readonly CoordSystem World = new(Point3.Zero);

    /// <summary>Unit X axis; setting it keeps Z and turns X (as near the value as possible) and Y about it.</summary>
    public Vector3 VecX { readonly get => mVecX; set => this = WithVecX(value); }
    /// <summary>Unit Y axis; setting it keeps X and turns Y (as near the value as possible) and Z about it.</summary>
    public Vector3 VecY { readonly get => mVecY; set => this = new(Org, mVecX, value); }
    /// <summary>Unit Z axis (VecX × VecY).</summary>
    public readonly Vector3 VecZ => mVecZ;

    /// <summary>The XY plane of this frame.</summary>
    public readonly PlaneDef PlaneDef => new(Org, mVecZ);

    /// <summary>Same axes, another origin.</summary>
    public readonly CoordSystem WithOrg(Point3 org) { var cs = this; cs.Org = org; return cs; }

    /// <summary>Same origin and Z axis, X turned towards x (projected onto the XY plane).</summary>
    public readonly CoordSystem WithVecX(Vector3 x)
    {
        Vector3 y = mVecZ * x;
        return new(Org, y * mVecZ, y);
    }

    /// <summary>The matrix from this frame's local coordinates to the enclosing ones.</summary>
    public readonly Matrix3 To() => Matrix3.To(this);

    /// <summary>Moves this frame by a transform.</summary>
    public void Xform(Matrix3 m) => this = this * m;

    /// <summary>The frame moved by a transform.</summary>
    public static CoordSystem operator *(CoordSystem cs, Matrix3 m)
        => new(cs.Org * m, cs.mVecX * m, cs.mVecY * m);

    /// <summary>The frame moved by a vector (same axes).</summary>
    public static CoordSystem operator +(CoordSystem cs, Vector3 v) => cs.WithOrg(cs.Org + v);

    public override readonly string ToString() => $"{Org} X{mVecX} Y{mVecY}";
}
