/*
 * Rectangular array of selected entities: C columns and R rows with pitches CP and RP, on a grid
 * rotated by the angle in box 4. C, R, CP and RP are static, so they carry over between uses.
 * Dragging after the first click sets either the pitches from the counts or, if Shift was held at
 * that click, the counts from the pitches.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace Flux
{
   sealed class ArrayerRect : EntSelectorToModify
   {
      public ArrayerRect(Drawing2 dwg) : base(dwg, EMode.RectArray, 2, 2542, 2544)
      {
         KeyboardMouseTandem = true;
         SetInputType(4, EWidgetInput.Angle);
         SetInputType(0, EWidgetInput.Number);
         SetInputType(1, EWidgetInput.Number);
         Arg[0] = C; Arg[1] = R; Arg[2] = CP; Arg[3] = RP;
      }

      protected override void Completed()
      {
         int nc = (int)Arg[0], nr = (int)Arg[1];
         double cp = CP, rp = RP, a = Arg[4];
         var ents = Ents.ToList();
         Dwg.Entities.RemoveRange(ents);

         foreach (var egrp in ents)
            for (int nc1 = 0; nc1 < nc; nc1++)
               for (int nr1 = 0; nr1 < nr; nr1++)
               {
                  var e1 = egrp.Clone();
                  // Each clone moves nc1 pitches along angle a, then nr1 pitches at right angles;
                  // with a = 0 and pitches of 100, clone (2, 1) lands at (200, 100).
                  var pt = Point2.Zero.RadialMove(nc1 * cp, a).RadialMove(nr1 * rp, a + Math.PI / 2);
                  e1.XForm(Matrix2.Translation(pt.X, pt.Y));
                  Dwg.Entities.Add(e1);
               }
         
         BHub.Selection = Ents;
      }

      protected override void DrawMore()
      {
         if (Phase == 1)
         {
            double a = Arg[4];
            if (C < 1 || R < 1) return;
            var p1 = Geo.P2(P0.X + C * CP, P0.Y + R * RP);
            // The preview draws C + 1 column lines and R + 1 row lines, rotated about P0.
            for (int n = 0; n <= C; n++)
            {
               double x = P0.X + n * CP;
               var pt0 = Geo.P2(x, P0.Y).Rotate(P0, a);
               var pt1 = Geo.P2(x, p1.Y).Rotate(P0, a);
               Lux.DrawPline(Pline.MakeLine(pt0, pt1));
            }
            for (int n = 0; n <= R; n++)
            {
               double y = P0.Y + n * RP;
               var pt0 = Geo.P2(P0.X, y).Rotate(P0, a);
               var pt1 = Geo.P2(p1.X, y).Rotate(P0, a);
               Lux.DrawPline(Pline.MakeLine(pt0, pt1));
            }
         }
      }

      protected override void OnMouse(int phase, bool click)
      {
         base.OnMouse(phase, click);
         if (phase == 0 & click && !RejectClick) { miUsePitch = UI.ShiftPressed; }
         if (phase == 1)
         {
            // The cursor is rotated back by the grid angle so dx and dy lie along the grid axes.
            var pt = P1.Rotate(P0,  -Arg[4]);
            double dx = pt.X - P0.X, dy = pt.Y - P0.Y;
            if (miUsePitch)
            {
               if (CP.IsZero() || RP.IsZero()) return;
               // E.g. CP = 100 and dx = 250 give C = 3; a drag against a pitch's sign flips that
               // pitch so the array follows the drag.
               C = (int)Math.Abs(dx / CP) + 1; R = (int)Math.Abs(dy / RP) + 1; Set(0, C, true); Set(1, R, true); 
               if (dx.Sign(1E-6) != CP.Sign(1E-6)) Set(2, (CP = -CP), true);
               if (dy.Sign(1E-6) != RP.Sign(1E-6)) Set(3, (RP = -RP), true);
            }
            else { Set(2, CP = dx / C, click); Set(3, RP = dy / R, click); }
         }
      }
      protected override void TypedIn(int box, double value)
      {
         switch (box)
         {
            // 0 resets to 2; other values are clamped to 1..10000 and truncated.
            case 0: C = value == 0 ? 2 : (int)value.Clamp(1, 10000); break;
            case 1: R = value == 0 ? 2 : (int)value.Clamp(1, 10000); break;
            case 2: CP = value; break;
            case 3: RP = value; break;
         }
      }

      internal protected override void PanelKeyPressed(Key key)
      {
         // Enter or Escape writes the current counts and pitches back into their boxes.
         if (key == Key.Enter | key == Key.Escape) { Set(0, C, true); Set(1, R, true); Set(2, CP, true); Set(3, RP, true); }
         base.PanelKeyPressed(key);
      }

      static int C = 2, R = 2;
      static double CP = 100, RP = 100;
      bool miUsePitch;
   }
}
