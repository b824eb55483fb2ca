/*
 * Turns a rectangle drag into a selection of cut steps, testing every step of every placement
 * under that placement's transform.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   internal class PartToolingSelector : RectSelector2D
   {
      FlatArranger.EditTooling mET;
      public PartToolingSelector(FlatArranger.EditTooling et)
      {
         mET = et;
      }
      public FlatArranger.EditTooling EditTooling => mET;
      protected override void Select(Bound2 bound,bool iCrossing)
      {
         var sel = new List<CutStepInstance>();
         foreach(var pt in mET.Pcmts)
         {
            var xfm = pt.Xfm;
            foreach(var cs in pt.Tech.AllSteps)
            {
               // Crossing mode takes steps that touch the rectangle; otherwise a step's whole
               // transformed bound must lie inside it.
               if(iCrossing ? cs.Crossing(bound,xfm) : bound.Contains(cs.GetBound(xfm)))
               {
                  sel.Add(new CutStepInstance(cs,pt.Tech,pt));
               }
            }
         }

         if(UI.ShiftPressed)
         {
            // With Shift held, matches are added one at a time; otherwise they replace the
            // selection.
            sel.ForEach(s =>BHub.SetSelection(s,EModifiers.Shift));
         }
         else
         {
            BHub.Selection = sel;
         }
      }
   }
}
