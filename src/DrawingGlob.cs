/*
 * Shows drawing-level controls: a fill-interior checkbox when the drawing has a view model, an
 * expander that scales the drawing by a factor, and a link to browse its entities.
 */
#region

#region

using System.Collections.Generic;

#endregion

#endregion

namespace Flux
{
  internal class DrawingGlob : Glob
  {
    public DrawingGlob(Drawing2 dwg) : base(dwg)
    {
      mDwg = dwg;
    }

    public override void GetUI(List<GElement> set)
    {
      {
        var vm = Lux.FindVMByObj(mDwg);
        if (vm != null) CheckBox(EGTag.FillInterior, "FillInterior", 0, vm);
      }
      using (new Expander(this, EGTag.ScaleDrawing, EGTag.OkCancel, DoScale))
        Number(EGTag.ScaleFactor, "ScaleFactor", .01, 100, 0.1);
      Navigate(GNavigate.EDir.Down, EGTag.Entities, ShowEntities);
    }

    private double ScaleFactor
    {
      get => mScaleFactor;
      set => mScaleFactor = value;
    }

    private void DoScale()
    {
      var sf = mScaleFactor;
      // Factors outside 0.001..1000 are ignored; mScaleFactor is static, so the last factor
      // entered is offered again for the next drawing.
      if (sf < 0.001 || sf > 1000)
        return;
      mDwg.XForm(Matrix2.Scaling(mScaleFactor));
    }

    private void ShowEntities()
    {
      if (mDwg.Entities.Count > 0)
        BHub.Selection = mDwg.Entities[0];
    }

    private static double mScaleFactor = 1;
    private readonly Drawing2 mDwg;
  }
}
