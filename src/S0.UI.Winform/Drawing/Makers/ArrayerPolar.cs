/*
 * Polar array of selected entities: pick a centre, then a reference direction, then a direction
 * whose angle from the reference becomes the step Ang. E and Ang are static, so the last count and
 * step carry over between uses.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
   sealed class ArrayerPolar : EntSelectorToModify
   {
      public ArrayerPolar(Drawing2 dwg) : base(dwg, EMode.PolarArray, 3, 2545, 2548)
      {
         SetInputType(3, EWidgetInput.Angle);
         Arg[0] = E; Arg[3] = Ang;
      }

      double mRefLineAng;

      protected override void DrawMore()
      {
         if (Phase == 1) Lux.DrawPline(Pline.MakeLine(P0, P1));
         if (Phase == 2)
         {
            double a = Ang, r = P0.DistTo(P2);
            // Preview shows one spoke per copy, starting at the reference direction.
            for (int n = 0; n < E; n++) Lux.DrawPline(Pline.MakeLine(P0, P0.RadialMove(r, mRefLineAng + n * a)));
         }
      }

      protected override void TypedIn(int box, double value)
      {
         switch (box)
         {
            case 0: E = value; break;
            case 1: P0 = Geo.P2(value, P0.Y); break;
            case 2: P0 = Geo.P2(P0.X, value); break;
            case 3: Ang = value; break;
         }
      }

      protected override void OnMouse(int phase, bool click)
      {
         base.OnMouse(phase, click);
         switch (phase)
         {
            case 0: if (!RejectClick) Set(1, P0, click); break;
            case 1: mRefLineAng = P0.AngleTo(P1); break;
            case 2: Ang = P0.AngleTo(P2) - mRefLineAng; Set(3, Ang, click); break;
         }
      }

      protected override void Completed()
      {
         // The originals are removed and replaced by E rotated clones each; n = 0 is an unrotated
         // copy, so E = 8 and Ang = 45° fill a full circle.
         var ents = Ents.ToList();
         Dwg.Entities.RemoveRange(ents);

         foreach (var e in ents)
            for (int n = 0; n < E; n++)
            {
               var e1 = e.Clone();
               e1.XForm(Matrix2.Rotation(P0, n * Ang));
               Dwg.Entities.Add(e1);

            }
         BHub.Selection = Ents;
      }

      internal protected override void PanelKeyPressed(Key key)
      {
         // On Enter, a count of 0 becomes 8; other counts are clamped to 1..500.
         if (key == Key.Enter) Set(0, Arg[0] == 0 ? 8 : Arg[0].Clamp(1, 500), true);
         base.PanelKeyPressed(key);
      }

      static double E = 8, Ang = Math.PI / 4;
   }
}
