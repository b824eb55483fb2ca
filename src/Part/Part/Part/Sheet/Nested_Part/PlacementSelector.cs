/*
 * Turns a rectangle drag into a selection of placement view models, replacing the selection or,
 * with Shift held, passing each through BHub with the Shift modifier.
 */
using System;
using System.Linq;

namespace Flux
{
  internal class PlacementSelector : RectSelector2D
  {
    #region Fields

    private FlatArrangerVM mFaVM;

    #endregion
    #region Constructors

    public PlacementSelector(FlatArrangerVM faVM) => mFaVM = faVM;

    #endregion
    #region Properties

    public FlatArranger Fa => mFaVM.Fa;

    #endregion
    #region Overrides

    /// <summary>
    /// Crossing mode takes placements whose outlines cross the box; otherwise the whole bound must
    /// lie inside.
    /// </summary>
    protected override void Select(Bound2 bound, bool iCrossing) {
      var sel = iCrossing
                  ? mFaVM.PcmtVMs.Where(a => a.Pcmt.PartOutlines.Any(x => x.Crossing(bound))).ToList()
                  : mFaVM.PcmtVMs.Where(a => bound.Contains(a.Pcmt.GetBound())).ToList();

      if (UI.ShiftPressed)
        sel.ForEach(s => BHub.SetSelection(s, EModifiers.Shift));
      else
        BHub.Selection = sel;
    }

    #endregion
  }
}
