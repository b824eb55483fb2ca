/*
 * Offers actions on bend mounts selected in one setup, kept sorted left to right. GetUI adds a
 * button only when that action's conditions hold: changing the tool, removing the mounts, merging
 * neighbouring same-tool mounts across their gaps, or moving a whole station group into a new
 * setup. Each action edits the setup's mount lists directly. A successful remove or merge sets the
 * owner's CodeDirty flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using EGTag = Flux.EElem;

namespace Flux
{
    //===================================================================================================
    internal class BendMountsGlob : Glob
    {
        readonly BendMount[] mBM; // >= 1
        public BendMountsGlob(BendMount[] bms) : base(bms)
        {
            // Sorting by X lets RemoveGap take the outer mounts from the two ends and lets GetUI
            // compare neighbours in pairs.
            mBM = bms.OrderBy(a => a.MountPt.X).ToArray();
        }
        //-----------------------------------------------------------------------------------------------
        public override void GetUI(List<GElement> set)
        {
            BTool t = mBM[0].Tool;
            double z = mBM[0].MountPt.Z;
            float h = mBM[0].Tool.Height;

            // sibling tools will always have the same Flavor because of how Sibs work; check left one only
            if (mBM.All(a => h.EQ(a.Tool.Height) && a.Tool.SplFlavor == t.SplFlavor) && !t.IsDVHolder)
            {
                Button(EGTag.ChangeTool, ChangeTool).Rank = -1; // last
            }

            bool mayReorder = true;
            BendSetup su = mBM[0].Setup;
            // Removal is allowed only if, for each selected mount, its downstream mounts (for an
            // adapter) or its adapter mounts (otherwise) are all selected too.
            foreach (BendMount m in mBM)
                if (!mBM.IsSupersetOf(m.Tool is BAdapter ? su.GetDownstreamMounts(m) : su.GetAdapterMounts(m)))
                    mayReorder = false;
            if (mBM.All(a => a.Tool.IsExtender))
                mayReorder = false;

            if (mayReorder)
                Button(EGTag.Remove, Remove);

            // Merging requires each mount to share either the first tool or its Z, and the
            // inventory entry for that tool must not be blank.
            if (mBM.All(a => (object)a.Tool == (object)t || a.MountPt.Z.EQ(z)) && !su.Owner.Inventory[t].IsBlank())
            {
                mayReorder = true;
                for (int i = 1; i < mBM.Length; i++)
                {
                    BendMount a = mBM[i-1];
                    BendMount b = mBM[i];
                    if ((object)a.Tool != (object)b.Tool)
                    {
                        mayReorder = false;
                        continue;
                    }
                    // Spans are shrunk by 1 so that touching mounts do not count as overlapping:
                    // [0,100] and [100,200] become [1,99] and [101,199]. Gaps over 500 also block
                    // merging.
                    if (a.XSpan.InflatedL(-1).Overlaps(b.XSpan.InflatedL(-1)))
                    {
                        mayReorder = false;
                        continue;
                    }
                    if (b.XSpan.Min-a.XSpan.Max > 500)
                    {
                        mayReorder = false;
                        continue;
                    }
                }
                if (mayReorder)
                    Button(EGTag.RemoveGap, RemoveGap);
            }

            HashSet<BendMount> mSt = mBM.ToHashSet();
            // If the first mount belongs to no station group, no new-setup option is offered.
            HashSet<BendMount> mJ = su.StationGroups.FirstOrDefault(a => a.Contains(mBM[0]))?.ToHashSet();
            if (mJ == null)
                return;
            // Only a complete station group can be split off, never the entire setup, and only
            // when no mount in the setup is a DV holder.
            if (mSt.SetEquals(mJ) && mBM.Length < su.Mounts.Count)
            {
                if (!su.Mounts.Any(a => a.Tool.IsDVHolder))
                {
                    Button(EGTag.ToNewSetup, MakeNewSetup, EIcon.BulletOrange);
                }
            }
        }
        void ChangeTool()
        {
            Hub.RunDialog(EDlg.SetupTools, ((Tech)mBM[0].Setup.Owner).Owner);
        }

        //-----------------------------------------------------------------------------------------------
        void MakeNewSetup()
        {
            BendSetup su = mBM[0].Setup;
            BendTech te = su.Owner;

            BendSetup so = new BendSetup(te);
            // The station index is read before any ops or mounts move. The ops with that station
            // number are then given the new setup.
            int nStn = su.StationGroups.IndexOf(a => a.Contains(mBM[0]));

            List<BendOp> oo = te.Ops.Where(a => a.NStation == nStn).ToList();

            foreach (BendMount m in mBM)
                so.Mounts.Add(m.Clone(so, 0));
            oo.ForEach(a => a.Setup = so);
            su.RemoveUnusedMounts();
            so.DoCenter();
            BHub.ClearSelection();

            if (!oo.Contains(te.SimOp) && oo.Count > 0)
                te.SimOp = oo[0];
            te.Redraw();
        }

        //-----------------------------------------------------------------------------------------------
        void RemoveGap()
        {
            BendMount sL = mBM[0];
            BendMount sR = mBM.Final();
            BendSetup su = sL.Setup;
            // This is checked before the selection is removed, because the selected mounts may
            // themselves be the blade window tools.
            bool sBW = su.Mounts.Any(m => m.IsBladeWindowTool);
            mBM.ForEach(a =>
            {
                su.Mounts.Remove(a);
            });
            // Takes the outer edges of the end mounts. For example, sL at X 100 and sR at X 600,
            // each of length 200, give xL 0 and xR 700: one mount 700 long, centred at 350.
            double xL = sL.MountPt.X - sL.Length/2;
            double xR = sR.MountPt.X + sR.Length / 2;
            EMountFlags fl = EMountFlags.SharedTool;
            if (sL.HasLeftEar)
                fl |= EMountFlags.LEar;
            if (sR.HasRightEar)
                fl |= EMountFlags.REar;
            // The ear flags come from the outer ends. If Compose returns null, the original mounts
            // are put back.
            BendMount so = BendMount.Compose(sL.Tool, su, null, xR - xL, fl);
            if (so != null)
            {
                so.MountPt = Geo.P3((xL + xR) / 2, sL.MountPt.Y, sL.MountPt.Z);
                so.IsFlipped = sL.IsFlipped;
                su.Mounts.Add(so);
                su.Owner.CodeDirty = true;
                BHub.Selection = so;
            }
            else
                su.Mounts.AddRange(mBM);

            if (sBW)
                su.Mounts.Redraw();
        }

        //-----------------------------------------------------------------------------------------------
        void Remove()
        {
            BendSetup so = mBM[0].Setup;
            foreach (BendMount m in mBM)
            {
                so.Mounts.Remove(m);
            }
            so.Owner.CodeDirty = true;
            BHub.ClearSelection();
        }
    }
}
