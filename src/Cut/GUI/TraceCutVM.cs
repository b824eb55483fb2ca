namespace Flux;

/// <summary>Draws a TraceCut step like any cut step; its panel (TraceCutGlob) reads the typed step from it.</summary>
public class TraceCutVM : CutStepVM
{
    public TraceCutVM(CutStepInstance csi) : base(csi) { }

    public TraceCut Cut => (TraceCut)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
