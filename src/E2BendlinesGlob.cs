/*
 * Panel for a selection of several bendlines, offering only a toggle that selects the drawing's
 * bendlines not currently selected; the drawing is reached through the first bendline, so the
 * array must not be empty.
 */
#region

#region

using System.Collections.Generic;
using System.Linq;

#endregion

#endregion

namespace Flux
{
  internal class E2BendlinesGlob : Glob
  {
    public E2BendlinesGlob(E2Bendline[] bends) : base(bends)
    {
      mBends = bends;
    }

    public override void GetUI(List<GElement> set)
    {
      Selection(EGTag.ToggleBendlines, ToggleBendlines);
    }

    private void ToggleBendlines()
    {
      BHub.Selection =
        mBends[0].Dwg.Bendlines.Where(a => !a.IsSelected);
    }

    private readonly E2Bendline[] mBends;
  }
}
