/*
 * Provides on-canvas editing handles for a single cut step. The base glob offers flip and delete
 * buttons and navigation up to the contour tooling of the step's entity. It rebases the step in
 * its Sheaf parent when detached. CutStepInstanceGlob.Make picks a specialised glob for the step's
 * concrete type and falls back to the base one.
 */
using System.Collections.Generic;

namespace Flux
{
    internal class CutStepGlob : Glob
    {
        protected readonly CutStep afu;
        protected readonly IStepCollection mTech;
        protected readonly FlatArranger.Placement mTechPcmt;
        public CutStepGlob(CutStep cut, IStepCollection tech, FlatArranger.Placement pcmt) : base(cut) 
        { 
            afu = cut;
            mTech = tech;
            mTechPcmt = pcmt;
        }
        public override void GetUI(List<GElement> set)
        {
            AddButtons(set);
        }
        protected override void OnAttach() 
        {
            base.OnAttach();
        }
        protected override void OnDetach() 
        {
            Sheaf.Rebase(afu.SHParent, afu);
            base.OnDetach(); 
        }
        // Add buttons for editing AF entity according to its type
        protected void AddButtons(List<GElement> set)
        {
            // Flip(false) serves as the test for whether the step can be flipped, and Flip(true)
            // below performs the flip. Delete takes the right half only when a flip button sits
            // beside it.
            if (afu.Flip(false))
            {
                set.Add(new GButton(EGTag.FlipDirection, Flip));
            }
            set.Add(new GButton(EGTag.Delete, Delete) { RightHalf = afu.Flip(false) });
        }
        protected void AddContourNavigation(List<GElement> set)
        {
            set.Add(new GNavigate(GNavigate.EDir.Up, EGTag.EditContourTooling, SelectEntity) { NoGang = true, ToolTip = 2640 });
        }
        void Flip()
        {
            afu.Flip(true);
            // Flipping a pline step changes its chain, so the tech rebuilds the step chain for
            // that pline.
            if (afu.Entity is E2Pline ep)
            {
                mTech.RedoStepChain(ep);
            }
            if (afu is TraceCut tc)
            {
                // When only one end lies on the sheet edge, flipping swaps which end that is, so
                // all globs are refreshed. An open pline with BD set also needs a redraw.
                if (tc.StartsOnSheetEdge != tc.EndsOnSheetEdge) Glob.Refresh();
                if (tc.EntityPline.Pline.IsOpen && tc.BD != null) Redraw();
            }
        }
        protected void Delete()
        {
            // The selection is cleared through a posted call after the step is removed.
            mTech.Remove(afu);
            BHub.PostClearSelection();
        }
        /// <summary>
        /// Replaces the selection with the tooling of the step's entity, using the same tech and
        /// placement.
        /// </summary>
        void SelectEntity() => BHub.Selection = EntityTooling.Make(afu.Entity, mTech, mTechPcmt);
        // shortcuts
        protected EPierce[] Pierces => afu.Config.Machine.Cut.Pierces;
    }
    internal class CutStepInstanceGlob : Glob
    {
        public static Glob Make(CutStepInstance csi) => csi.Step switch
        {
            StitchCut st => new StitchCutGlob(st, csi.Tech, csi.TechPcmt),
            TraceCut tc => new TraceCutGlob(tc, csi.Tech, csi.TechPcmt),
            PointCut pc => new PointCutGlob(pc, csi.Tech, csi.TechPcmt),
            ScrapCut sc => new ScrapCutGlob(sc, csi.Tech, csi.TechPcmt),
            SliceCut sc => new SliceCutGlob(sc, csi.Tech, csi.TechPcmt),
            LaserText lt => new LaserTextGlob(lt, csi.Tech, csi.TechPcmt),
            _ => new CutStepGlob(csi.Step, csi.Tech, csi.TechPcmt)
        };
        public CutStepInstanceGlob() : base(null) { }
    }
}
