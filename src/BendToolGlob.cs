/*
 * Fills the tooltip for a bend tool: first the facts shared by all tools, then punch or die
 * details, then the tool group, load and coining. Whether ToolGroup or AltToolGroup is shown
 * depends on whether BoostCmd is blank.
 */
using System;
using System.Collections.Generic;
using EGTag = Flux.EElem;

namespace Flux
{
    internal class BendToolGlob : Glob
    {
        readonly BTool mT;
        public BendToolGlob(BTool bt) : base(bt)
        {
            mT = bt;
        }

        public override void GetTips(List<GElement> set)
        {
            Infos(EGTag.Name, mT.ShortName, EGTag.Catalog, mT.Owner?.Name, EGTag.BTShape, mT.Group, EGTag.Height, mT.Height);
            if (mT is BPunch P)
                Infos(EGTag.Radius, P.Radius, EGTag.AngleD, P.Angle);
            if (mT is BDie D)
            {
                Infos(EGTag.VWidth, D.VWidth, EGTag.VWidthType, D.VWidthType.XL());
                // When TBSAngle is set or the flavor is AngleTB, TBSAngle is shown as the angle
                // (blank when it is NaN) and Angle is shown as the minimum angle.
                if (!D.TBSAngle.IsNaN() || D.SplFlavor == BTool.ESplFlavor.AngleTB) // traveling bunter; bridge
                {
                    Info(EGTag.AngleD, D.TBSAngle.IsNaN()? "": D.TBSAngle.ToString());
                    Info(EGTag.MinAngle, D.Angle);
                }
                else
                    Info(EGTag.AngleD, D.Angle);
                Info(EGTag.Radius, D.Radius);
            }

            String tg = BA.BoostCmd.IsBlank() ? mT.ToolGroup: mT.AltToolGroup;
            if (!tg.IsBlank())
                Info(EGTag.BToolGroup, tg);
            Info(EGTag.LTonnage, mT.MaxLoad);
            if (mT.IsCoining)
                Info(EGTag.Coining, MiscExtensions.XL(130));
        }
    }
}
