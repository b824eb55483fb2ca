namespace Flux;

/// <summary>Draws one cutting step: its paths in the colour of its kind (outer contours, holes, markings, other
/// cuts), highlighted while selected. Its object is the CutStepInstance a pick selects.</summary>
public class CutStepVM : VModel
{
    public CutStepVM(CutStepInstance csi) : base(csi) => Instance = csi;

    public CutStepInstance Instance { get; }
    public CutStep Step => Instance.Step;

    /// <summary>The colour of a step's kind</summary>
    public static Color32 KindColor(CutStep step) => step switch {
        { IsMarking: true } => Color32.Magenta,
        PointCut => Color32.Orange,
        TraceCut { IsInner: true } => Color32.DarkGreen,
        TraceCut => Color32.Blue,
        _ => Color32.DarkRed,
    };

    public override void Draw()
    {
        Lux.Layer = ELayer.PathMachine;
        Lux.Color = UILayers.GetColor(ELayer.PathMachine, Step.IsSelected ? EMood.Hot : Mood, KindColor(Step));
        foreach (var p in Step.Toolpaths)
            if (p.Count == 0)
                Lux.DrawPointMarker(p.P1, 7);
            else
                Lux.DrawPline(p);
        if (Step is PointCut)
            Lux.DrawPointMarker(Step.StartPt, 9, kind: EPointMarker2D.Circle);
    }

    /// <summary>Distance from the point (step coordinates) to the nearest path of the step</summary>
    public double DistTo(Point2 pt) => Step.Toolpaths.Count == 0 ? double.MaxValue
        : Step.Toolpaths.Min(a => a.Count == 0 ? a.P1.DistTo(pt) : a.DistTo(pt));
}
