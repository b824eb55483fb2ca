/*
 * Edits a part's cut tech by handing commands, keys, scene setup and teardown to one CutAgent
 * built over the part's CutTech at construction. The part may hold a different CutTech later, so
 * activation and Refresh re-read mPart.CutTech and pass it to the agent. Refresh also stores the
 * saved AgentState on that tech before Activate(true) rebuilds from it. Machine and material
 * switches write into the tech's Config. SwitchLaserDBPage lets the user pick a laser database
 * page and guards against losing bevel cuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
    // CutTech 편집을 위한 에이전트
    internal class PartCutAgent : PartEditAgent
    {
        FlatTech mTech;
        readonly CutAgent mAgentImp;
        public PartCutAgent(PartEditor pe) : base(pe)
        {
            mTech = mPart.CutTech;
            mAgentImp = new CutAgent(mTech, true);
        }
        public override void Activate(bool active)
        {
            base.Activate(active);
            if (active)
            {
                mTech = mPart.CutTech;
                CmdBar.SetCmds(ECmd.Show3DSketch,
                               ECmd.MaximizeEditor, ECmd.Machines, ECmd.DisplayMode, ECmd.CutConditions, ECmd.Machines,
                               ECmd.Alloc, mAgentImp.GetTechCmd(), ECmd.Display, ECmd.Exit);
                // The agent's scene is kept both as the global UI scene and in mScene, which
                // Deactivate and the State getter use later.
                Lux.UIScene = mScene = mAgentImp.Activate(MakeWrapperVM, mTech);
            }
            else
            {
                mAgentImp.Deactivate(mScene);
                mScene = null;
            }
        }
        public override bool HandleCmd(ECmd cmd, object[] data) => mAgentImp.HandleCmd(cmd, data);
        protected override bool KeyWatch(Key key) => mAgentImp.HandleKey(key);
        public override void Refresh(AgentState state)
        {
            // Deactivating first tears down the old scene, and the state is then set on the newly
            // read tech so reactivation picks it up.
            Activate(false);
            mTech = mPart.CutTech;
            mTech.AgentState = state;
            Activate(true);
        }
        public override AgentState State
        {
            get
            {
                // State 는 Tool 변경 시에만 호출되므로 다음 체크도 의미가 없을 듯...
                return (mScene != null) ? new AgentState(mScene) : null;
            }
        }
        public override Machine Machine => mTech.Config.Machine;
        public override IList<MCIndex> Machines => UI.GetMachines(Machine);
        public override void SwitchMachine(Machine mc)
        {
            // Only a different CutMachine is applied, and the same assignment also makes it the
            // CutMachine default.
            if (mc is CutMachine a && a != mTech.Config.Machine)
            {
                // 현재 머신이 마스터 머신일 경우 마스터 전체 변경
                mTech.Config.Machine = CutMachine.Default = a;
            }
            Undo.Mark(6484 /*Cutting machine switched*/.XL());
        }
        public override void SwitchedMaterial()
        {
            mTech.Config.MaterialName = mPart.Info.MatlName;
            mTech.Config.Thickness = mPart.Thickness;
        }
        public void SwitchLaserDBPage()
        {
            var config = mTech.Config;
            var book = LaserDBBook.Get(config.Machine.Id);
            // Pages are looked up in the book of the current machine by material, thickness, film
            // and treatment, and bestPageUsageCount is passed to each comparison control.
            var pages = book.GetLenientPagesFor(mPart.Info.Material, mPart.Thickness, 
                                                mPart.Settings.Info.Film, mPart.Settings.Info.Treatment,
                                                out var bestPageUsageCount).ToList();
            // The current page is preselected by its index, and only a non-negative result is
            // treated as a choice.
            var idx = UI.PickOne(
                    from x in pages select CutUILib.MakeComparativeTextControl(x,
                            (float)mPart.Thickness, mPart.Settings.Info.Film, mPart.Settings.Info.Treatment, bestPageUsageCount),
                    pages.IndexOf(x => x.Id == config.LaserPage.Id));
            if (idx >= 0)
            {
                var page = pages[idx];
                if (config.LaserPage.Id != page.Id)
                {
                    // The switch goes ahead without asking when no PlineCut step has a bevel or
                    // the new page supports CutBevel. Otherwise the user is asked, with Yes as
                    // default, and No leaves the page unchanged.
                    if (!mTech.AllSteps.OfType<PlineCut>().Any(a => a.HasBevel)
                     || page.ProcOptions.HasFlag(ELaserProcessOptions.CutBevel)
                     || MsgBox.Display(MsgBox.EStyle.YesNo | MsgBox.EStyle.DefaultYes,
                                       9050 /*"The change of laser machine page discards existing bevel cutting action, and the bevels may disappear if the part is re-exported to Flow."*/.XL(),
                                       9051 /*"Use Bevel Cut" option will avoid that. Continue anyway?"*/.XL(), null) == MsgBox.EResult.Yes)
                    {
                        config.LaserPage = page.Used();
                        if (mPart.CutTech is null) mPart.DoCutTooling();
                        Undo.Mark(6486 /*Laser cutting condition changed*/.XL());
                    }
                }
            }
        }
    }
}
