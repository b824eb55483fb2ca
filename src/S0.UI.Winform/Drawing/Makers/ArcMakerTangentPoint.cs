/*
 * Draws an arc that starts at a point along a given tangent direction and ends at an offset from
 * that start. Box 2 holds the tangent angle and boxes 3 and 4 the end offset.
 */
namespace Flux
{
   sealed class ArcTangentPtMaker : OnePlineMaker
   {
      public ArcTangentPtMaker(Drawing2 dwg) : base(dwg, EMode.ArcTangent, 3, 2514, 2517)
      {
         SetInputType(2, EWidgetInput.Angle);
         CtrlClickFinish = true;
      }

      double mTangent;
      Vector2 mDiff;

      protected override void TypedIn(int box, double value)
      {
         switch (box)
         {
            case 0: P0 = Geo.P2(value, P0.Y); break;
            case 1: P0 = Geo.P2(P0.X, value); break;
            // P1 is a unit step along the tangent, used for the phase 1 preview.
            case 2: P1 = P0.RadialMove(1, mTangent = value); break;
            case 3: P2 = P0.Move(mDiff.X = value, mDiff.Y); break;
            case 4: P2 = P0.Move(mDiff.X, mDiff.Y = value); break;
         }
         // Moving the start keeps the end offset, so the arc is moved rather than reshaped.
         if (box is 0 or 1) P2 = P0 + mDiff;
      }

      protected override void OnMouse(int phase, bool click)
      {
         switch (phase)
         {
            case 0: Set(0, P0, click); break;
            case 1: Set(2, mTangent = P0.AngleTo(P1), click); break;
            case 2: Set(3, mDiff = P2 - P0, click); break;
         }
      }

      protected override Pline MakePline(int phase)
      {
         var p0 = Geo.P2(Arg[0], Arg[1]);

         switch (phase)
         {
            case 1: return Pline.MakeLine(p0, P1);
            case 2: return Pline.MakeArc(p0, mTangent, p0 + mDiff);
            default: return null;
         }
      }
   }
}
