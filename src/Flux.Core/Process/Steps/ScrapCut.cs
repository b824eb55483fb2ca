/*
 * Shows a selected scrap cut as grey filled cut-out outlines, moved by the placement transform
 * when there is one. It also builds the cut's property panel and tooltip. From the panel the user
 * can delete the scrap, select every scrap cut in the step collection, or navigate up to the
 * owning contour cut. Deleting clears the owner's Scrap, marks undo, and reselects the owner in a
 * posted call.
 */
namespace Flux;

[Glob(Draw = true)]
class ScrapCutGlob: Glob
{
   private readonly ScrapCut  mCut;
   private readonly IStepCollection mTech;
   private readonly FlatArranger.Placement mTechPcmt;


   public ScrapCutGlob(ScrapCut cut, IStepCollection tech, FlatArranger.Placement techPcmt):
      base(cut)
   {
      mCut = cut;
      mTech = tech;
      mTechPcmt = techPcmt;
   }

   public ScrapCutGlob(ScrapCutVM svm):
      this(svm.Cut, svm.Tech, svm.TechPcmt)
   {}

   //----------------------------------------------------------------------------
   protected override void OnDetach()
   {
      // When the handle is detached, the cut is rebased on its SHParent before the base cleanup.
      mCut.SHParent.Rebase(mCut);
      base.OnDetach();
   }

   public override void OnDraw()
   {
      Lux.Layer = ELayer.UISelScrap;
      Lux.Color = Color32.Gray(120);
      // A missing or identity placement lets the cut-outs be filled as they are. Otherwise each
      // one is transformed first.
      if (mTechPcmt == null || mTechPcmt.Xfm.IsIdentity)
      {
         foreach (Pline a in mCut.CutOuts)
            Lux.FillPline(a, 0);
      }
      else
      {
         Matrix2 xfm = mTechPcmt.Xfm;
         foreach (Pline a in mCut.CutOuts)
            Lux.FillPline(a.Xformed(xfm), 0);
      }
   }

   public override void GetUI(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.ScrapCut));
      set.Add(new GButton(EGTag.Delete, Delete));
      set.Add(new GChoices(EGTag.CutCondition, this, "CutCondition", "CutConditions"));
      set.Add(new GTextBox(EGTag.ScrapGridAppLength, mCut.Settings, "ScrapGridAppLength", 0, 25, 0.1));
      set.Add(new GTextBox(EGTag.ScrapGridSize, mCut.Settings, "ScrapGridSize", 5, 999, 1));
      set.Add(new GSelection(EGTag.SelectAllScrapCuts, SelectAllScrapCuts));
      set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.ContourTooling, SelectOwner) { NoGang = true});
   }
   public override void GetTips(List<GElement> set)
   {
      set.Add(new GHeader(EGTag.ScrapCut));
      GInfo.Multiple(set, 
                     EGTag.CutCondition, mCut.CC.Name,
                     EGTag.ScrapGridAppLength,mCut.Settings.ScrapGridAppLength,
                     EGTag.ScrapGridSize,     mCut.Settings.ScrapGridSize);
   }

   protected override void OnObjPropChanged(object obj, EProp prop)
   {
      // ScrapChanged means the settings object was recreated, so the drawing is refreshed.
      if (prop == EProp.ScrapChanged) //Settings gets recreated
         Redraw();
   }


   /// <summary>
   ///   for binding
   /// </summary>
   private int CutCondition
   {
      // The binding works with an index into the laser page's condition list. The setter stores
      // the Id of the condition at that index.
      get => mCut.Config.LaserPage.Conds.IndexOf(mCut.CC);

      set => mCut.CCId = mCut.Config.LaserPage.Conds[value].Id;
   }

   private string[] CutConditions => mCut.Config.LaserPage.XLatedCutConditionNames;


   private void Delete()
   {
      // The owner is kept in a local so the posted selection can wrap it after Scrap has been
      // cleared.
      PlineCut own = mCut.Owner;
      mCut.Owner.Scrap = null;
      Undo.Mark(6470.XL());
      BA.Post(() => BHub.Selection = new CutStepInstance(own, mTech, mTechPcmt));
   }


   private void SelectOwner()
   {
      BHub.Selection = new CutStepInstance(mCut.Owner, mTech, mTechPcmt);
   }

   private void SelectAllScrapCuts()
   {
      // Every PlineCut that has a scrap cut contributes its scrap, wrapped as a CutStepInstance.
      BHub.Selection = mTech.AllSteps.OfType<PlineCut>().Where(a => a.Scrap != null).Select(x => new CutStepInstance(x.Scrap, mTech, mTechPcmt));
   }
}
