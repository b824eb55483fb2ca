namespace Flux;

/// <summary>Draws a StitchCut step like any cut step; its panel (StitchCutGlob) reads the typed step from it.</summary>
public class StitchCutVM : CutStepVM
{
    public StitchCutVM(CutStepInstance csi) : base(csi) { }

    public StitchCut Cut => (StitchCut)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
