/*
 * Edits the individual suction cups of a cup gripper, chosen either by cup number or, when the
 * gripper defines cup groups, by group number. Attaching selects the picked cup, hides robots and
 * highlights the matching cup mechanisms; GetUI lays out the controls and moves the simulation to
 * the grip source. Edits to cup state and type are written as new configs onto grip sources, and
 * RedoGripper then rebuilds the cups from Config and redraws. The fields mCupNo, mGroupIdx and
 * mAllCups hold the selection state that the properties read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
    class BCupGripCupsGlob : Glob
    {
        BendTech                       mTech;
        BSuctionCupProxy               mProxy;
        CellComponent                  mComponent;
        IBSimStage                     mStage;
        BCupGrip                       mGrip;
        BRobotHider                    mHider;
        int                            mCupNo,
                                       mGroupIdx;
        bool                           mAllCups = true;

        /// <summary>
        /// mTech and mStage stay null unless the component is a BCComponent, so later members check
        /// mTech before touching the simulation.
        /// </summary>
        BCupGripCupsGlob(BSuctionCupProxy prox)
          : base(prox.Component)
        {
          mComponent = (mProxy = prox).Component;
          mGrip = (BCupGrip)mComponent.Item;
           if(mComponent is BCComponent comp)
           {
              mTech = comp.Owner.Tech;
              mStage = mTech.SimStage;
           }
        }

        /// <summary>
        /// Returns null instead of a panel while picking for a tooltip or when the component is not
        /// a BCComponent.
        /// </summary>
        public static BCupGripCupsGlob Make(BSuctionCupProxy prox)
        {
            if ( prox.Component is BCComponent && !Hub.PickingForTooltip)
            {
                return new BCupGripCupsGlob(prox);            
            }
            return null;
        }

        protected override void OnAttach()
        {
            if (mTech != null)
                if (mComponent is BCComponent comp)
                {
                    if (!Hub.PickingForTooltip)
                        CupNo = mProxy.Index;
                    // The hider is created in regrip mode when the current stage is a BCRegrip,
                    // and OnDetach disposes it.
                    mHider = new BRobotHider(mTech, mStage is BCRegrip);
                    foreach (var (mech, i) in CupMechs.WithIndices())
                        mech.IsSelected = i == CupNo;
                    comp.PFire(EProp.ColorUpdateDuringSim);
                }
        }

        protected override void OnDetach()
        {
            mHider?.Dispose();
        }

        public override void GetUI(List<GElement> set)
        {
            Header(EGTag.EditSuction);
            if (mGrip.HasCupGroups)
            {
                // In grouped mode the group is taken from the current cup, and mCupNo moves to the
                // group's first cup. For example, with CupGroup {1,1,2} and CupNo 1, the group is
                // 1 and mCupNo becomes 0. Assigning GroupIdx to itself reruns its setter to
                // refresh the fields and the highlighting.
                GroupNo = mGrip.CupGroup[CupNo];
                Choices(EGTag.GroupNo, nameof(GroupIdx), nameof(GroupNos));
                mCupNo = mGrip.CupGroup.IndexOf(GroupNo);
                GroupIdx = GroupIdx;
            }
            else
            {
                Choices(EGTag.CupNo, nameof(CupNo), nameof(CupNos));

            }
            Choices(EGTag.CupState, nameof(CupState), nameof(CupStates));
            Choices(EGTag.CupType, nameof(CupType), nameof(CupTypes), true);
            CheckBox(EGTag.AllCups, nameof(AllCups), 5041);
            Button(EGTag.ResetCups, ResetCups, 5042);
            Navigate(GNavigate.EDir.Prev, EGTag.Prev, () => GotoCup(-1), 5043);
            Navigate(GNavigate.EDir.Next, EGTag.Next, () => GotoCup(1), 5044);
            Navigate(GNavigate.EDir.Down, EGTag.EditGripper, mComponent, 5037);
            if (mTech != null)
            {
                // Simulates to the regrip stage when that is the grip source, otherwise to the
                // cell's pickup phase.
                var obj = mStage.GetGripSource(EBPhase.None);
                if (obj is BCRegrip regrip)
                    mTech.SimulateTo(regrip, EBPhase.None, 1);
                else
                    mTech.SimulateTo(mTech.Cell.Pickup, EBPhase.Pickup, 0.0001);
            }
        }

        bool AllCups
        {
            get => mAllCups;
            set
            {
                mAllCups = value;
                Refresh();
            }
        }

        int CupNo
        {
            get => mCupNo;
            set
            {
                mCupNo = value;
                // A value of -1 skips the screen refresh, and it also clears all highlighting
                // because no index equals -1.
                if (value != -1)
                {
                    DataToScreen(EGTag.CupType);
                    DataToScreen(EGTag.CupState);
                }
                CupMechs.ForEach((mech, i) => mech.IsSelected = mCupNo == i);
            }
        }

        /// <summary>
        /// Labels are one-based while CupNo is zero-based: NCups 3 gives "1", "2", "3".
        /// </summary>
        string[] CupNos => mGrip.NCups.Generate(a => (a + 1).ToString()).ToArray();

        /// <summary>
        /// Cup mechanisms are found by their "CUP:" name prefix, and their position in this list is
        /// used as the cup index.
        /// </summary>
        List<Mechanism> CupMechs => mComponent.Mech.EnumTree.Where(a => a.Name.StartsWith("CUP:")).ToList();

        int GroupIdx
        {
            get => mGroupIdx;
            set
            {
                mGroupIdx = value;
                var v = GroupNo;
                mCupNo = mGrip.CupGroup.IndexOf(v);
                DataToScreen(EGTag.CupType);
                DataToScreen(EGTag.CupState);
                // Highlights every cup in the chosen group, not only the first.
                CupMechs.ForEach((mech, i) => mech.IsSelected = mGrip.CupGroup[i] == v);
            }
        }

        int[] GroupNos => mGrip.GetActiveGroups();

        int GroupNo
        {
            get => GroupNos[mGroupIdx.Clamp(0, GroupNos.Length)];
            set => GroupIdx = GroupNos.IndexOf(value);
        }

        /// <summary>
        /// Without cup groups the cell's pickup is the source; with groups the stage supplies it.
        /// </summary>
        IGripSource GripSrc
        {
            get
            {
                if (mTech == null)
                    return null;
                if (!mGrip.HasCupGroups)
                    return mTech.Cell.Pickup;
                return mStage.GetGripSource(EBPhase.None);
            }
        }

        BCupGripConfig Config
        {
            get => GripSrc?.GripConfig as BCupGripConfig;
        }

        int CupState
        {
            // With no config, the state reads as 1 and the type reads as an empty string.
            get => Config?.CupState[mCupNo] ?? 1;
            set
            {
                if (Config == null)
                    return;
                var states = Config.CupState.ToArray();
                // In grouped mode the state goes to every cup of the current group; otherwise it
                // goes only to the current cup.
                if (mGrip.HasCupGroups)
                {
                    var v = GroupNo;
                    for (int i = 0; i < mGrip.CupGroup.Length; i++)
                        if (mGrip.CupGroup[i] == v)
                            states[i] = value;
                }
                else
                    states[mCupNo] = value;

                mTech.GripSources.ForEach(a => _ = a.GripConfig);
                GripSrc.GripConfig = (BGripConfig)Config.WithCupState(states);
                RedoGripper();
            }
        }

        string[] CupStates => MiscExtensions.XLSplit(4578);

        string CupType
        {
            get => Config?.CupType[mCupNo].ToUpper() ?? "";
            set
            {
                if (Config == null)
                    return;
                var types = Config.CupType.ToArray();
                var gn = GroupNo;
                bool hgb = mGrip.HasCupGroups;
                for (int i = 0; i < Config.CupType.Length; i++)
                {
                    // A cup gets the new type if it is the current cup, if AllCups is set, or if
                    // it is in the current group.
                    if (i == mCupNo || mAllCups || (hgb && mGrip.CupGroup[i] == gn))
                        types[i] = value;
                }

                // Only the first BCPickup stage that holds a cup config receives the new types,
                // whereas CupState writes through GripSrc.
                foreach (var stage in mTech.Stages)
                    if (stage is BCPickup pck)
                        if (pck.GripConfig is BCupGripConfig cfg)
                        {
                            pck.GripConfig = cfg.WithCupTypes(types);
                            break;
                        }
                RedoGripper();
            }
        }

        List<GChoiceItem> CupTypes
        {
            get
            {
                var ti = new List<GChoiceItem>();
                var cup = BSuctionCup.SafeGet(Config.CupType[0] ?? "");
                double h = cup.Height;
                foreach (var sc in mGrip.PossibleCups)
                {
                    // Cups whose height differs from the first cup's are listed as disabled with a
                    // message, unless AllCups is set.
                    bool en = mAllCups || h.EQ(sc.Height);
                    ti.Add(new GChoiceItem(sc.Name.ToUpper(), sc.Name.ToUpper(), en, en ? null: MiscExtensions.XL(4546)));
                }
                return ti;
            }
        }

        void GotoCup(int delta)
        {
            if (mGrip.HasCupGroups)
            {
                var ga = GroupNos;
                var gi = ga.IndexOf(GroupNo);
                // Adding Length before the modulo keeps a step back from going negative. With
                // groups {1,2,4} at index 0 and delta -1, (0+3-1)%3 = 2, which selects group 4.
                GroupNo = ga[(gi + ga.Length + delta) % ga.Length];
                DataToScreen(EGTag.GroupNo);
            }
            else
            {
                // Same wrap for cups: with NCups 4, CupNo 0 and delta -1, the result is 3.
                CupNo = (CupNo + mGrip.NCups + delta) % mGrip.NCups;
                DataToScreen(EGTag.CupNo);
            }
        }

        void ResetCups()
        {
            // Clears the config on every grip source, then rebuilds the cups and refreshes the
            // panel.
            mTech?.GripSources.ForEach(a => a.GripConfig = null);
            RedoGripper();
            Refresh();
        }

        void RedoGripper()
        {
            if (mTech != null)
            {
                BCupGrip.UpdateCups(mComponent, mComponent.Mech, Config, mCupNo);
                mTech.Redraw();
            }
        }
    }
}
