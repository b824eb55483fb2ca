/*
 * Builds the property panel for a BendTech: a header and a button that, for every op, clears its
 * Setup and calls RestGauges, then sets CodeDirty and clears the selection.
 */
using System.Collections.Generic;

namespace Flux
{
    internal class BendTechGlob : Glob
    {
        private BendTech mTech;
        public BendTechGlob(BendTech tech) : base(tech)
        {
            mTech = tech;
        }
        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader("Bend Tech"));
            set.Add(new GButton(EGTag.DropAllTooling, DropAllTooling));
        }
        private void DropAllTooling()
        {
            mTech.Ops.ForEach(a =>
            {
                a.Setup = null;
                a.RestGauges();
            });
            mTech.CodeDirty = true;
            BHub.Selection = null;
        }
    }
}
