/*
 * Draws an arc from a centre, a radius and start and end angles, entered by mouse or typed into
 * boxes 0 to 4. Each typed value recomputes both end points from the stored radius and angles, so
 * the boxes stay consistent in any order.
 */
namespace Flux
{
   sealed class ArcCenterPtMaker : OnePlineMaker
   {
      public ArcCenterPtMaker(Drawing2 dwg) : base(dwg, EMode.Arc, 3, 2510, 2513)
      {
         SetInputType(3, EWidgetInput.Angle); SetInputType(4, EWidgetInput.Angle);
         CtrlClickFinish = true;
      }

      protected override void TypedIn(int box, double value)
      {
         switch (box)
         {
            case 0: P0 = Geo.P2(value, P0.Y); break;
            case 1: P0 = Geo.P2(P0.X, value); break;
            case 2: mR = value; break;
            case 3: mSA = value; break;
            case 4: mEA = value; break;
         }
         P1 = P0.RadialMove(mR, mSA);
         P2 = P0.RadialMove(mR, mEA);
      }

      protected override void OnMouse(int phase, bool click)
      {
         switch (phase)
         {
            case 0: Set(0, P0, click); break;
            // One click fixes both radius and start angle.
            case 1: Set(2, mR = P0.DistTo(P1), click); Set(3, mSA = P0.AngleTo(P1), click); break;
            case 2: Set(4, mEA = P0.AngleTo(P2), click); break;
         }
      }
      
      protected override Pline MakePline(int phase)
      {
         var p0 = Geo.P2(Arg[0], Arg[1]);
         var p1 = p0.RadialMove(mR, mSA);
         var p2 = p0.RadialMove(mR, mEA);

         switch (phase)
         {
            case 1: return Pline.MakeLine(p0, p1);
            // Shift picks clockwise; holding Ctrl keeps the last direction stored in miCCW.
            case 2: bool d = !UI.CtrlPressed ? miCCW = !UI.ShiftPressed : miCCW; return Pline.MakeArc(p1, p0, p2, d);
            default: return null;
         }
      }

      double mR, mSA, mEA;
      bool miCCW = true;
   }
}
