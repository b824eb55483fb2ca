namespace Flux;

/// <summary>Draws a PointCut step like any cut step; its panel (PointCutGlob) reads the typed step from it.</summary>
public class PointCutVM : CutStepVM
{
    public PointCutVM(CutStepInstance csi) : base(csi) { }

    public PointCut Cut => (PointCut)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
