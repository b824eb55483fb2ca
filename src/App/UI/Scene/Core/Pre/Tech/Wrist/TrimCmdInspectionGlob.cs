/*
 * Shows a trim command in the inspector, with tips for its poses and developer controls to
 * simulate, jog along the command and toggle a sphere plot. The jogger and the plot are created
 * lazily from the command's posture interpolation. The plot starts disabled, so OnDraw draws
 * nothing until the checkbox is ticked.
 */
using System.Collections.Generic;
namespace Flux;

[Glob(Draw = true)]
class TrimCmdInspectionGlob : Glob
{
    CmdSimJogger _jogger;
    AttitudeVectorPlot _plot;

    public TrimCmdInspectionGlob(TrimCmdInspection cmdInfo) : base(cmdInfo) { }

    TrimCmdInspection CmdInfo => (TrimCmdInspection)Obj;

    #region MI members
    
    public override void GetUI(List<GElement> set)
    {
        Header("Trim cmd info");
        set.Add(new GButton("Sim", StartSim));
        // The slider spans 0 to the command length, and each value is sent straight to
        // PositionJog.
        set.Add(new GSlider("Jog", EGTag.None, 0, CmdInfo.CmdLength, 0, JogPositionSetter) { OneLine = true, Developer = true });
        set.Add(new GCheckBox("Sphere plot", false, ShowSpherePlot) { Developer = true });
    }

    public override void GetTips(List<GElement> set)
    {
        Header("Trim cmd info");
        Info("Start pose", CmdInfo.PoseA);
        Info("End pose", CmdInfo.PoseB);
        Info("Interpolation", CmdInfo.PoseIntrType);
        set.Add(new GInfo("Path info", CmdInfo.GetNcCmdName()) { Developer = true });
        set.Add(new GInfo("Vertical cmd", CmdInfo.PoseA.IsAbsVertical && CmdInfo.PoseB.IsAbsVertical) { Developer = true });
    }

    /// <summary>
    /// Reading Jogger creates one if none exists, so detaching always stops and homes the
    /// simulator.
    /// </summary>
    protected override void OnDetach() => Jogger.Reset();

    public override void OnDraw() => Plot.DrawSphercalPlot();

    #endregion MI members
    
    void StartSim()
    {
        // Dropping the cached jogger forces a new one built from a freshly fetched posture
        // interpolation.
        _jogger = null;
        Jogger.Start();
    }

    void JogPositionSetter(EGTag tag, double offset) => Jogger.PositionJog(offset);

    CmdSimJogger Jogger => _jogger ?? (_jogger = new CmdSimJogger(CmdInfo.Tech, CmdInfo.GetSimPostureIntr()));
    
    void ShowSpherePlot(bool show)
    {
        Plot.DisablePlot = !show;
        Redraw();
    }
    
    AttitudeVectorPlot Plot
    {
        get
        {
            if (_plot == null)
            {
                _plot = AttitudeVectorPlot.Create(CmdInfo.GetSimPostureIntr());
                // Starts hidden to match the checkbox's default of false.
                _plot.DisablePlot = true;
            }
            return _plot;
        }
    }
}
