namespace Flux;

/// <summary>Draws a LaserText step like any cut step; its panel (LaserTextGlob) reads the typed step from it.</summary>
public class LaserTextVM : CutStepVM
{
    public LaserTextVM(CutStepInstance csi) : base(csi) { }

    public LaserText Cut => (LaserText)Step;
    public IStepCollection Tech => Instance.Tech;
    public FlatArranger.Placement TechPcmt => Instance.TechPcmt;
}
