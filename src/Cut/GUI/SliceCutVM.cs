namespace Flux;

/// <summary>Draws a SliceCut step like any cut step; its panel (SliceCutGlob) reads the typed step from it.</summary>
public class SliceCutVM : CutStepVM
{
    public SliceCutVM(CutStepInstance csi) : base(csi) { }

    public SliceCut Cut => (SliceCut)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
