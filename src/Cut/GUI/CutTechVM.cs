namespace Flux;

/// <summary>Shows a cutting technology being edited: its drawing and one CutStepVM a step (following the steps as
/// they change). Picks a step near the mouse, or a corner of a selected contour cut.</summary>
public class CutTechVM : VModel
{
    public CutTechVM(IStepCollection tech, FlatArranger.Placement pcmt = null) : base(tech)
    {
        Tech = tech;
        Pcmt = pcmt;
    }

    public IStepCollection Tech { get; }
    /// <summary>The placement the technology is shown at (null: the part's own coordinates)</summary>
    public FlatArranger.Placement Pcmt { get; }

    /// <summary>Makes the VModel of the drawing (by default a plain DrawingVM)</summary>
    public Func<Drawing2, DrawingVM> DwgVMMaker { get; set; }

    public override VModel GetChildVM(int n)
    {
        if (n == 0)
            return mDwgVM ??= (DwgVMMaker ?? (d => DrawingVM.Make(d, EPartView.Cutting)))(Tech.Dwg);
        SyncSteps();
        return n - 1 < mSteps.Count ? mSteps[n - 1] : null;
    }

    /// <summary>The VModel of the step nearest to pt within the pick distance, or null</summary>
    public VModel PickStep(Point2 pt)
    {
        SyncSteps();
        pt = Local(pt);
        double tol = PickDist;
        return mSteps.Select(a => (VM: a, Dist: a.DistTo(pt))).Where(a => a.Dist <= tol).OrderBy(a => a.Dist).FirstOrDefault().VM;
    }

    /// <summary>The corner of a selected contour cut within the pick distance of pt, or null</summary>
    public CornerInstance PickCorner(Point2 pt)
    {
        pt = Local(pt);
        double tol = PickDist;
        CornerInstance best = null;
        double min = double.MaxValue;
        foreach (var cut in Tech.AllSteps.OfType<PlineCut>().Where(a => a.IsSelected))
        {   var c = cut.Contour;
            int n = c.IsClosed ? c.Count : c.Count + 1;
            for (int i = 0; i < n; i++)
            {   double d = c.GetNode(i).DistTo(pt);
                if (d <= tol && d < min)
                {   min = d;
                    best = new CornerInstance(cut, i, Tech, Pcmt);
                }
            }
        }
        return best;
    }

    public override Matrix3 GetXFM() => Pcmt?.Xfm.ToMatrix3();

    public override void Draw() => CutSeqVM.DrawSequenceLines(Tech);

    protected override void OnShow() => Tech.PWatch(OnTechChanged);
    protected override void OnHide() => Tech.PUnwatch(OnTechChanged);

    void OnTechChanged(object sender, EProp prop)
    {
        if (SyncSteps())
            ChildAdded();
        Redraw();
    }

    /// <summary>Brings the step VModels in line with the steps; true if they changed</summary>
    bool SyncSteps()
    {
        var steps = Tech.AllSteps.ToList();
        if (steps.Count == mSteps.Count && steps.Select((s, i) => mSteps[i].Step == s).All(a => a))
            return false;
        var keep = mSteps.ToDictionary(a => a.Step);
        var old = mSteps.ToList();
        mSteps.Clear();
        mSteps.AddRange(steps.Select(s => keep.TryGetValue(s, out var vm) ? vm : new CutStepVM(new CutStepInstance(s, Tech, Pcmt))));
        foreach (var gone in old.Except(mSteps))
            gone.Removed(this);
        return true;
    }

    Point2 Local(Point2 pt) => Pcmt == null ? pt : pt * Pcmt.InvXfm;

    static double PickDist => Lux.PickTolerance / Math.Max(UIScene?.PixelsPerMM ?? 1, 1e-9);

    DrawingVM mDwgVM;
    readonly List<CutStepVM> mSteps = [];
}
