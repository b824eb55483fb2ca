namespace Flux;

/// <summary>Draws a ScrapCut step like any cut step; its panel (ScrapCutGlob) reads the typed step from it.</summary>
public class ScrapCutVM : CutStepVM
{
    public ScrapCutVM(CutStepInstance csi) : base(csi) { }

    public ScrapCut Cut => (ScrapCut)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
