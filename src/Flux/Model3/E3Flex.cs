namespace Flux;

/// <summary>A bend of the sheet between two planes: a cylindrical zone of inner radius Spine.Radius turning by
/// Spine.Angle about the bend axis. <see cref="Socket"/> is its frame where it leaves the leeward plane: origin on
/// the face the leeward plane stands on (its local z = 0) at one end of the bend line, X along the bend line over
/// <see cref="Length"/>, Y out of the leeward plane into the bend, Z the leeward plane's thickness direction. The
/// bend turns toward +Z when <see cref="IsUp"/>. Radius, K-factor and deduction are kept consistent through
/// <see cref="BendRule"/>.</summary>
public class E3Flex : E3Thick
{
    public enum EKind { Bend, Coin }

    public E3Flex(CoordSystem socket, double length, double radius, double angle, bool up, double thickness, double kFactor)
    {
        mSocket = socket;
        Length = length;
        IsUp = up;
        mSpine = new FlexSpine(radius, Math.Abs(angle), kFactor, thickness);
        Thickness = thickness;
    }

    /// <summary>The bend itself (radius, angle, K-factor, thickness).</summary>
    public FlexSpine Spine { get { mSpine.Thickness = Thickness; return mSpine; } }

    public EKind Kind { get; set; } = EKind.Bend;

    /// <summary>The bend's frame where it leaves the leeward plane; setting it moves the windward side along.</summary>
    public CoordSystem Socket
    {
        get => mSocket;
        set
        {
            var old = GetTailCS();
            mSocket = value;
            MoveWindward(old);
        }
    }

    /// <summary>Length of the bend along its axis.</summary>
    public double Length { get; set; }

    /// <summary>True if the bend turns toward the leeward plane's thickness side.</summary>
    public bool IsUp { get; internal set; }

    /// <summary>True if the bend turns away from the thickness side (seen from the thickness side, a ridge).</summary>
    public bool IsMountain => !IsUp;

    /// <summary>Inner radius; a change moves the windward side to the new bend.</summary>
    public double Radius
    {
        get => mSpine.Radius;
        set
        {
            var old = GetTailCS();
            mSpine.Radius = value;
            MoveWindward(old);
            DropFlat();
        }
    }

    public double KFactor { get => mSpine.KFactor; set { mSpine.KFactor = value; PFire(EProp.Shape); DropFlat(); } }

    /// <summary>An edit of the bend drops its part's flat, to be unfolded from the model again (as a thickness change in the
    /// model view does); the bending gives the bends the K-factors of the flat's lines through their spines.</summary>
    void DropFlat() { if (Model?.Owner is Part part) part.Dwg = null; }

    /// <summary>The bend deduction; setting it sets the K-factor.</summary>
    public double Deduction
    {
        get => Spine.Deduction;
        set
        {
            double k = BendRule.KFromDeduction(value, mSpine.Angle, mSpine.Radius, Thickness);
            if (!double.IsNaN(k)) KFactor = k;
        }
    }

    /// <summary>The flat width of the bend zone (the allowance).</summary>
    public double FlatLength => Spine.Allowance;

    public bool IsRadiusFixed { get; set; }
    public bool IsPreBent { get => mPreBent; set { mPreBent = value; DropFlat(); } }
    public bool IsPostBent { get; set; }
    public bool IsCoining { get => Kind == EKind.Coin; set { Kind = value ? EKind.Coin : EKind.Bend; DropFlat(); } }

    /// <summary>Number of strokes the bend is made in.</summary>
    public int PhaseCount { get; set; } = 1;

    /// <summary>A name given to the bend by its source.</summary>
    public string Moniker { get; set; }

    /// <summary>The UID of the bend line this bend was folded from (0 if none).</summary>
    public int BendlineUID { get; set; }

    /// <summary>The pieces hanging from this bend (the windward plane).</summary>
    public IEnumerable<E3Thick> Children => Windward;

    /// <summary>A point of the bend axis.</summary>
    public Point3 AxisPoint => mSocket.Org + mSocket.VecZ * (IsUp ? Thickness + Radius : -Radius);

    /// <summary>The bend's frame where it enters the windward plane: the socket turned about the bend axis by the angle.</summary>
    public CoordSystem GetTailCS() => mSocket * Turn(1);

    /// <summary>The corner of the outer face at the start of the bend line, at the socket (false) or the tail (true).</summary>
    public Point3 GetOuterCornerPoint(bool atTail)
    {
        var cs = atTail ? GetTailCS() : mSocket;
        return IsUp ? cs.Org : cs.Org + cs.VecZ * Thickness;
    }

    /// <summary>The outer face unrolled: X along the bend line, Y along the outer arc.</summary>
    public Point2[] OuterTrims
    {
        get
        {
            double h = mSpine.Angle * (mSpine.Radius + Thickness);
            return [new(0, 0), new(Length, 0), new(Length, h), new(0, h)];
        }
    }

    /// <summary>The bend zone in the flat: X along the bend line, Y across it over the flat length; its outlines
    /// (counter-clockwise) and holes (clockwise) as folded, stretched across with the flat length.</summary>
    public Pline[] Trims
    {
        get => mTrims == null ? [Pline.MakeRectangle(0, 0, Length, FlatLength)] : [.. mTrims.Select(a => a.Xformed(Matrix2.Scaling(Point2.Zero, 1, FlatLength / mTrimsW)))];
        set { mTrims = value; mTrimsW = FlatLength; }
    }

    /// <summary>How far each flange reaches beyond the bend: the leeward one against Socket.VecY, the windward one
    /// along the tail's VecY (0 where no plane hangs).</summary>
    public double[] FlangeHeights
    {
        get
        {
            var tail = GetTailCS();
            return [Reach(Leeward as E3Plane, GetOuterCornerPoint(false), -mSocket.VecY),
                    Reach(Windward.OfType<E3Plane>().FirstOrDefault(), GetOuterCornerPoint(true), tail.VecY)];
        }
    }

    /// <summary>The inner (0) or outer (1) face of the bend as a mesh.</summary>
    public Mesh3 GetSTLModel(int face)
    {
        var pts = new List<Point3>();
        double z = (face == 0) == IsUp ? Thickness : 0;
        for (int i = 0; i <= Steps; i++)
        {
            var m = Turn((double) i / Steps);
            pts.Add((mSocket.Org + mSocket.VecZ * z) * m);
            pts.Add((mSocket.Org + mSocket.VecZ * z + mSocket.VecX * Length) * m);
        }
        return Mesh3.MakeFenceWall(pts);
    }

    protected override Mesh3 MakeMesh()
    {
        var mesh = new Mesh3();
        var ring = new List<Point3>();   // the cross-section at x = 0, round its outline
        for (int i = 0; i <= Steps; i++) ring.Add(mSocket.Org * Turn((double) i / Steps));
        for (int i = Steps; i >= 0; i--) ring.Add((mSocket.Org + mSocket.VecZ * Thickness) * Turn((double) i / Steps));
        var along = mSocket.VecX * Length;
        var wall = new List<Point3>();
        foreach (var p in ring.Append(ring[0])) { wall.Add(p); wall.Add(p + along); }
        var w = Mesh3.MakeFenceWall(wall);
        mesh.Pts.AddRange(w.Pts);
        mesh.Tris.AddRange(w.Tris);
        int n = Steps + 1;
        for (int end = 0; end < 2; end++)     // the two end caps, quads between inner and outer arcs
        {
            int b = mesh.Pts.Count;
            mesh.Pts.AddRange(ring.Select(p => end == 0 ? p : p + along));
            for (int i = 0; i < Steps; i++)
                mesh.Tris.AddRange(end == 0 ? [b + i, b + 2 * n - 1 - i, b + i + 1, b + i + 1, b + 2 * n - 1 - i, b + 2 * n - 2 - i]
                                            : [b + i, b + i + 1, b + 2 * n - 1 - i, b + i + 1, b + 2 * n - 2 - i, b + 2 * n - 1 - i]);
        }
        return mesh;
    }

    /// <summary>The rotation about the bend axis by the fraction <paramref name="f"/> of the bend angle.</summary>
    Matrix3 Turn(double f) => Matrix3.Rotation(AxisPoint, mSocket.VecX, (IsUp ? 1 : -1) * mSpine.Angle * f);

    int Steps => Math.Max(2, (int) Math.Ceiling(mSpine.Angle / (Math.PI / 18)));

    /// <summary>Moves the windward side from the old tail frame to the current one.</summary>
    internal void MoveWindward(CoordSystem oldTail)
    {
        var m = Matrix3.To(oldTail).GetInverse() * Matrix3.To(GetTailCS());
        foreach (var w in Windward) MoveTree(w, m);
        ShapeChanged();
    }

    /// <summary>Makes the bend start from its windward side: the socket becomes the old tail seen from the other side.</summary>
    internal void TurnRound()
    {
        var t = GetTailCS();
        mSocket = new CoordSystem(t.Org + t.VecX * Length, -t.VecX, -t.VecY);
        if (mTrims != null) mTrims = [.. mTrims.Select(a => a.Xformed(Matrix2.Rotation(Math.PI) * Matrix2.Translation(new Vector2(Length, mTrimsW))))];   // the zone seen from its other side
        ShapeChanged();
    }

    static void MoveTree(E3Thick t, Matrix3 m)
    {
        if (t is E3Plane p) p.Xfm *= m;
        else if (t is E3Flex f) { f.mSocket *= m; f.ShapeChanged(); }
        foreach (var w in t.Windward) MoveTree(w, m);
    }

    static double Reach(E3Plane p, Point3 from, Vector3 dir)
        => p == null || p.TrueShape.Length == 0 ? 0 : Math.Max(0, p.TrueShape[0].Discretize(MeshMaker.Tol).Max(a => (a * p.Xfm - from).Dot(dir)));

    CoordSystem mSocket;
    readonly FlexSpine mSpine;
    Pline[] mTrims;
    double mTrimsW;
    bool mPreBent;
}
