/*
 * Shows buttons that flip the model up-down or rotate it 90° counter-clockwise. Flip toggles the
 * part flip on the reorient tech.
 */
using System.Collections.Generic;

namespace Flux
{
    internal partial class TrimOrientationGlob : Glob
    {
        public TrimOrientationGlob(ReorientTech reorientTech)
            : base(reorientTech)
        {
        }
        
        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader("Reorient Model"));
            set.Add(new GButton("Flip up-down", Flip));
            set.Add(new GButton("Rotate 90 CCW", Rotate90Ccw));
        }

        private void Flip()
        {
            ReorientTech.Tech.ToggleFlipPart();
        }

        private ReorientTech ReorientTech => (ReorientTech) Obj;
    }
}
