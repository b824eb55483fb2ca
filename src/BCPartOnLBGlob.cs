using System;
using System.Collections.Generic;
using static Flux.EGTag;
using static Flux.GNavigate;

namespace Flux
{
   /// Glob for making Part On light box
   [Glob(Draw = true)]
   class BCPartOnLBGlob : BCellGlob
   {
      /// <summary>
      /// The part's placement on the light box is kept in the pickup's PartLightXfm, which this
      /// glob edits in place.
      /// </summary>
      public BCPartOnLBGlob(BCPartOnLBProxy proxy) : base(proxy.Cell, proxy) => mPickup = mCell.Pickup;

      public override void GetUI(List<GElement> set)
      {
         // H E A D E R
         Header(L._1175);

         // C E N T E R
         NumberPair(PositionXY, nameof(XPosition), -4000, 4000, 10, 4430, ",",
            EGTag.YPosition, nameof(YPosition), -4000, 4000, 10, 4430);

         // A N G L E
         Number(EGTag.Angle, nameof(Angle), -Math.PI, Math.PI, 5);

         Navigate(EDir.Up, Camera, new BCameraProxy(), 5047);
         Navigate(EDir.Down, LightBox, mPickup.BackLight);

         mTech.SimulateTo(mPickup, EBPhase.Opened_to_ShiftVector_presentation);
      }

      public override void OnDraw()
      {
         var lbp = (Vector3)mPickup.BackLight.Corner;
         // Raised by the box's height so the shift vector starts on the box's top face, not on its
         // corner's base.
         lbp.Z += ((BLightBox)mPickup.BackLight.Item).Size.Z;

         var cs = CoordSystem.World + mCell.CellOrigin + lbp;
         var pp = CoordSystem.World * mPickup.PartLightXfm * mPickup.BackLight.Xfm;

         BCellUtil.DrawShiftVector(cs, pp);
      }

      /// <summary>
      /// The angle of the part in the light box
      /// </summary>
      double Angle
      {
         get 
         {
            var v = Vector3.XAxis * mPickup.PartLightXfm;
            // The heading of the part's X axis in the light box, in -π..π, the same range the
            // Angle field allows.
            return Math.Atan2(v.Y, v.X);
         }
         set
         {
            var cs = CoordSystem.World * mPickup.PartLightXfm;
            var t100 = Vector3.XAxis.Rotate(EAxis.Z, value);
            // Y is taken as Z × X with the old Z and origin, so setting the angle only turns the
            // part about the box's normal.
            var t101 = cs.VecZ * t100;
            mPickup.PartLightXfm = Matrix3.To(new CoordSystem(cs.Org, t100, t101));
         }
      }

      /// <summary>
      /// The center of the part relative to the light box corner
      /// </summary>
      Point3 Center
      {
         get
         {
            var backLightCorner = mPickup.BackLight.Corner;
            // The part's origin is carried to the world through both transforms, then made
            // relative to the cell origin and the box corner, and rounded to 0.1.
            var t1 = Point3.Zero * mPickup.PartLightXfm * mPickup.BackLight.Xfm - mCell.CellOrigin - backLightCorner;
            return ((Point3)t1).Round(1);
         }
         set
         {
            // Works on the difference from the current, rounded value, so a coordinate left
            // unchanged adds nothing.
            var diff = value - Center;
            var d1 = BCellUtil.GetAdjustVector(mPickup.PartLightXfm, mPickup.BackLight.Xfm, diff);
            mPickup.PartLightXfm *= Matrix3.Translation(d1);
            Redraw();
         }
      }

      /// <summary>
      /// Get or set the X position of the part in the light box within the margin.
      /// </summary>
      double XPosition
      {
         get => Center.X;
         // Z stays as it is: only X and Y are edited here.
         set => Center = Geo.P3(value, Center.Y, Center.Z);
      }

      /// <summary>
      /// Get or set the Y position of the part in the light box within the margin.
      /// </summary>
      double YPosition
      {
         get => Center.Y;
         set => Center = Geo.P3(Center.X, value, Center.Z);
      }

      /// <summary>
      /// The component to glob
      /// </summary>
      readonly BCPickup mPickup;
   }
}
