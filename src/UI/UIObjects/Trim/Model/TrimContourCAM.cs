namespace Flux;

/// <summary>A closed trim contour of a component: its points (part coordinates) with the surface normals there, whether
/// it is cut, the user's tilt pegs, and the cut made of it.</summary>
public class TrimContourCAM
{
    public TrimContourCAM(TrimPartCAM part, List<Point3> pts, List<Vector3> normals, bool isOuter)
    {
        TrimPart = part;
        Points = pts;
        Normals = normals;
        IsOuter = isOuter;
        Cut = new TrimCutCAM(this);
        var lies = StancePath.ComputeLies([.. pts, pts[0]]);
        Pegs.AddRange(lies.SkipLast(1).Select(a => new StancePeg(this, a)));
    }

    public TrimPartCAM TrimPart { get; }
    public TrimTech Tech => TrimPart.Tech;
    public List<Point3> Points { get; }
    public List<Vector3> Normals { get; }
    public bool IsOuter { get; }
    public TrimCutCAM Cut { get; }

    /// <summary>The places where the user tilts the nozzle (a peg at each point of the contour to start with)</summary>
    public List<StancePeg> Pegs { get; } = [];

    public bool IsSkipped
    {
        get => mSkipped;
        set { if (mSkipped != value) { mSkipped = value; Tech.ToolpathDirty(); } }
    }

    /// <summary>The length of the closed contour</summary>
    public double Length => Points.Select((p, i) => p.DistTo(Points[(i + 1) % Points.Count])).Sum();

    /// <summary>The circle fitted to the contour</summary>
    public FrustumDesc FrustumDesc => mFrustum ??= new FrustumDesc(Points);

    /// <summary>The runs of the cut's commands lying in one plane</summary>
    public List<CmdCoplanarityInfoPresenter> CoplanarityInfoPresenters
        => Cut.CmdSeq == null ? [] : [.. Cut.CmdSeq.ComputeCoplanars().Select(a => new CmdCoplanarityInfoPresenter(a))];

    /// <summary>The stances round the contour as mounted (closed: the first again at the end), attitudes along the
    /// normals (turned over if the surface or the tooling is inverted), without tilts</summary>
    public StancePath CreateBasePath()
    {
        var xfm = TrimPart.PlacementXfm * Tech.PartMountXfm;
        double sign = TrimPart.CutSurfaceInverted ^ Tech.ToolingFlipped ? -1 : 1;
        var stances = Points.Select((p, i) => new Stance(p * xfm, Normals[i] * xfm * sign)).ToList();
        if (stances.Count > 0) stances.Add(stances[0]);
        return new StancePath(stances);
    }

    /// <summary>The base path with the attitude tilt of the technology (leaning the nozzle along the travel) and the
    /// tilts of the pegs applied</summary>
    public StancePath CreateStancePath()
    {
        var path = CreateBasePath();
        if (Tech.AttitudeTilt != 0)
        {
            var lies = StancePath.ComputeLies(path.Stances.Select(a => a.Point).ToList());
            path = new StancePath(path.Stances.Select((st, i) => {
                var t = path.ComputeTangentAtLie(lies[i]);
                var lat = st.Vector * t;
                return lat.IsZero ? st : st.Reoriented(st.Vector * Matrix3.Rotation(lat, Tech.AttitudeTilt));
            }));
        }
        foreach (var peg in Pegs.Where(a => a.Tilt != 0))
            path = path.TiltAdjusted(peg.Lie, peg.ReconstructStance());
        return path;
    }

    bool mSkipped;
    FrustumDesc mFrustum;
}
