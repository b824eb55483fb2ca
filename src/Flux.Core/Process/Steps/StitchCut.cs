/*
 * Selection handle for a stitch cut that draws the cut's trace in orange up to a simulated step.
 * The Simulate slider sets mState, and OnDraw draws only the first mState segments of the trace.
 * Curved segments are drawn as Bézier strips and straight ones as line pairs. The trace is
 * transformed by the placement once and cached. The panel can select all stitch cuts or all laser
 * steps in the step collection.
 */
namespace Flux;

[Glob(Draw = true)]
class StitchCutGlob: CutStepGlob
{
   /// <summary>
   /// mTrace caches the placed trace after the first use of Trace.
   /// </summary>
   private Pline          mTrace;
   private readonly StitchCut  mCut;
   /// <summary>
   /// mState is the number of trace segments to draw. It starts at 0, so nothing is drawn until the
   /// slider moves.
   /// </summary>
   private int                 mState;

   #region Constructor

   public StitchCutGlob(StitchCut pc, IStepCollection tech, FlatArranger.Placement pcmt):
      base(pc, tech, pcmt)
   {
      mCut = pc;
   }

   public StitchCutGlob(StitchCutVM tvm):
      this(tvm.Cut, tvm.Tech, tvm.TechPcmt)
   {}
   #endregion
   //----------------------------------------------------------------------------
   public override void OnDraw()
   {
      Lux.Layer = ELayer.UISelMultiSimulate;
      Lux.Color = Color32.Orange;

      List<Point2> pts = new();
      List<Point2> curves = new();

      // Curves and straight lines are gathered into separate lists, so each kind goes out in one
      // draw call.
      foreach (Segment a in Trace.Segs.Take(mState))
      {
         if (a.IsCurved)
            a.ToBeziers(curves);
         else
         {
            pts.Add(a.A);
            pts.Add(a.B);
         }
      }

      if (curves.Count > 0)
         Lux.Draw(EDraw.Bezier4LinesStrip, curves);

      if (pts.Count > 0)
         Lux.Draw(EDraw.Lines, pts);
   }

   public override void GetUI(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.StitchCut));
      AddButtons(set);

      set.Add(new GChoices(EGTag.CutCondition, this, "CutCondition","CutConditions"));
      // The slider runs from 0 to the trace's count, and each change stores the truncated value
      // and redraws.
      set.Add(new GSlider(null, EGTag.Simulate, 0, mCut.Trace.Count, 0,
                          delegate(EGTag a, double b)
                             {
                                mState = (int) b;
                                Redraw();
                             }) { ShowTicks = false });
      set.Add(new GSelection(EGTag.SelectAllStitchCuts, SelectAllStitchCuts) { ToolTip = EStr.StitchCutTT });
      set.Add(new GSelection(EGTag.SelectAllPlineCuts, SelectAllLaserCuts) { ToolTip = EStr.LaserCutTT});
      AddContourNavigation(set);
   }

   public override void GetTips(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.StitchCut));
      GInfo.Multiple(set, EGTag.CutCondition, mCut.CC.Name,
                          EGTag.ContourCount,mCut.ContourCount);
   }


   /// <summary>
   ///   for binding
   /// </summary>
   private int CutCondition
   {
      get => mCut.Config.LaserPage.Conds.IndexOf(mCut.CC);

      set => mCut.CCId = mCut.Config.LaserPage.Conds[value].Id;
   }

   private string[] CutConditions => mCut.Config.LaserPage.XLatedCutConditionNames;

   /// <summary>
   ///   Trace goes through the technique's placement matrix
   /// </summary>
   private Pline Trace => mTrace ??= mTechPcmt == null ? mCut.Trace : mCut.Trace.Clone().Xform(mTechPcmt.Xfm);


   /// <summary>
   ///   Selects all  cuts in the program
   /// </summary>
   private void SelectAllLaserCuts()
   {
      // Every LaserStep in the collection is selected, not only stitch cuts.
      BHub.Selection = mTech.AllSteps.OfType<LaserStep>().Select(x => new CutStepInstance(x, mTech, mTechPcmt));
   }

   /// <summary>
   ///   Selects all stitch cuts in the program
   /// </summary>
   private void SelectAllStitchCuts()
   {
      BHub.Selection = mTech.AllSteps.OfType<StitchCut>().Select(x => new CutStepInstance(x, mTech, mTechPcmt));
   }
}
