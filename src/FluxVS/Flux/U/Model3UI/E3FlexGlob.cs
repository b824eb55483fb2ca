/*
 * Supplies the tooltips, property panel and developer overlay for a bend (flex) entity of a 3D
 * part model. Make chooses the object: a BendOpGlob when the part editor is in Bend view and a
 * bend operation holds this flex, otherwise an instance of this class. GetTips reports bend
 * geometry and identity data. GetUI builds editable Radius, KFactor and Deduction fields bound by
 * name to the private properties below. Their setters write through to the flex and refresh the
 * linked field, with mSetting breaking the loop between Deduction and KFactor. OnDraw draws
 * flange-height dimensions only when BA.DeveloperMC is set.
 */
using System;
using System.Linq;
using static Flux.BHub;
using static Flux.MiscExtensions;
using static Flux.Hub;
using System.Collections.Generic;

namespace Flux { 
   //=======================================================================================
   [Glob(Draw = true)]
   class E3FlexGlob : Glob { 
      private readonly E3Flex mFlex;

      /// <summary>
      /// Set while the Deduction or KFactor setter refreshes the other field, so that a setter
      /// reached during that refresh skips its own refresh instead of bouncing back and forth.
      /// </summary>
      bool mSetting;
      private E3FlexGlob(E3Flex flex) : base(flex) { 
         mFlex = flex;
      }

      public override void OnDraw() {

         if(!BA.DeveloperMC) return;

         double[] heights = mFlex.FlangeHeights;

         Lux.Layer = ELayer.Trace3;
         Lux.Color = Color32.Blue;
         // Two passes, one per flange: pass 0 starts at one outer corner and measures along the
         // negative socket Y axis, and pass 1 starts at the other corner and measures along the
         // tail coordinate system's Y axis, each using its own entry of FlangeHeights.
         for(int ii = 0; ii < 2; ii++) { 
            var ray         = Lux.GetRay();
            Point3 startPt  = mFlex.GetOuterCornerPoint(ii == 1),
                   endPt    = startPt + mFlex.Socket.VecX,
                   corner   = default,
                   p1       = default;                               

            // Places the dimension where the cursor ray passes nearest the edge line through
            // startPt along the socket X axis. When GetLineLineDist returns false, the dimension
            // stays at the corner point.
            if(!Geo.GetLineLineDist(ray.Start, ray.End, startPt, endPt, ref p1, ref corner))
               corner = startPt;
                                                            
            Vector3 dir = ii == 0 ? -mFlex.Socket.VecY 
                                  :  mFlex.GetTailCS().VecY;
            Point3 end  = corner + dir * heights[ii];
            // Leader offset: the product of the dimension vector with the socket X axis,
            // normalized and scaled by 50 / PixelsPerMM, so it keeps the same screen length at any
            // zoom.
            Vector3 test = ((end - corner) * mFlex.Socket.VecX).Normalized() * 50 / Lux.UIScene.PixelsPerMM;
            Point3 mid  = corner.Midpoint(end),
                   stop = mid + test;
            // Draws the dimension segment from corner to end and a leader from its midpoint out to
            // stop.
            Lux.Draw(EDraw.Line, new[] { corner, end, mid, stop });
            // The label shows the measured length to 3 decimals, placed half a leader length
            // beyond the leader's tip.
            Lux.DrawBillboardText(corner.DistTo(end).ToS(3), stop + test / 2, 14f);
         }
         // Restores the layer and color so that later drawing is not traced in blue.
         Lux.Layer = ELayer.None;
         Lux.Color = Color32.Black;
      } 
      //----------------------------------------------------------------------------  
      public static Glob Make(E3Flex flex) {
         PartEditor part = PartEditor.Current;
         if((part != null) && part.Skin == EPartView.Bend) {
            var misc = part.Part.BendTech;
            // Looks for the first bend operation whose flex list contains this flex. If none does,
            // the method falls through to the plain flex object even in Bend view.
            BendOp  op = misc.Ops.FirstOrDefault(a => a.Flexes.Contains(flex));
            if(op != null)
               return new BendOpGlob(op);
         }
         return new E3FlexGlob(flex);
      } 
      //..............................................................................  
      public override void GetTips(List<GElement> areas) {
         FlexSpine spine = mFlex.Spine;
         if(spine != null) {
            // The angle shown is PI minus the spine angle. For example, a spine angle of 2PI/3 is
            // shown as PI/3, and a right-angle spine stays at PI/2.
            GInfo.Multiple(areas, 
               EGTag.Radius, spine.Radius,
               EGTag.Angle, Math.PI - spine.Angle,
               EGTag.BendDeduction,  mFlex.Deduction,
               EGTag.KFactor, spine.KFactor.ToS(4),
               EGTag.BendFlatWidth, mFlex.FlatLength
            );
            // Coining is reported only when the flex is flagged as coining and its radius is
            // within the larger of 3.5 and the tool library's maximum coining radius. GetUI uses
            // the same radius limit.
            if(spine.Radius <= Math.Max(3.5, BToolLibrary.MaxCoiningRadius) && mFlex.IsCoining)
               Info(EGTag.Coining, MiscExtensions.XL(130));
            if(mFlex.IsPreBent)
               Info(EGTag.PreBent, true);
            if(mFlex.IsPostBent)
               Info(EGTag.PostBent, true);
         }
         Info("UID", mFlex.UID);
         Info("Children", mFlex.Children.Select(a=>a.UID).ToCSV(",", "'"));
         if(mFlex.Leeward != null)
            Info("Leeward", mFlex.Leeward.UID);
         if(!mFlex.Moniker.IsBlank())
            Info("Moniker", mFlex.Moniker);
         if(mFlex.BendlineUID > 0)
            Info("BendlineUID", mFlex.BendlineUID);

      } 
      //..............................................................................   
      public override void GetUI(List<GElement> areas) {
         // The editable fields and selection helpers appear only in Unfold view. The STL button at
         // the end appears in every view.
         if(PartEditor.Current is { Skin: EPartView.Unfold }) { 
            var kind = mFlex.Kind;
            if(kind == E3Flex.EKind.Bend || kind == E3Flex.EKind.Coin) {
               // The radius field is left out when the flex's radius is fixed, but K-factor and
               // deduction stay editable.
               if(!mFlex.IsRadiusFixed)
                  Number(EGTag.Radius, nameof(Radius), 0.1, 10000, .1, -1, 0);
               Number(EGTag.KFactor, nameof(KFactor), -.5, 1.5, .01, 4, 0);
               Number(EGTag.Deduction, nameof(Deduction), 0, 100, .01, 4, 0).GangIfSame = true;
               CheckBox(EGTag.PreBent, nameof(mFlex.IsPreBent), 335, mFlex);
               // The coining checkbox is offered only for right-angle bends (within 0.0001 rad)
               // that also meet the coining radius limit.
               if(mFlex.Spine.Angle.EQ(Math.PI/2, 0.0001) && mFlex.Spine.Radius <= Math.Max(3.5, BToolLibrary.MaxCoiningRadius))
                  CheckBox(EGTag.Coining, nameof(mFlex.IsCoining), 442, mFlex);
            }
            Button("ShowTrims", ShowTrimCurves);
            var flexList = mFlex.Model.Flexes.ToList();
            if(flexList.Count > 1)
               Selection(EGTag.AllFlexes, SelectAllFlexes, 0);
            // Counts the flexes that SelectSameRadius would pick. This flex always counts itself,
            // so a count of 1 means no other flex matches. The range check hides the button in
            // that case, and also when every flex matches, which Select All already covers.
            int first = flexList.Count(a => a.IsRadiusFixed == mFlex.IsRadiusFixed && a.Radius.EQ(mFlex.Radius, 0.01));
            if(first.Between(2, flexList.Count - 1))
               Selection(EGTag.SameRadius, SelectSameRadius, 0);
            // Same rule for bend angle, with a tolerance of 0.001 rad.
            first = flexList.Count(a => a.Spine.Angle.EQ(mFlex.Spine.Angle, 0.001));
            if(first.Between(2, flexList.Count - 1))
               Selection(EGTag.SelectSameAngleBendlines, SelectSameAngle, 0);
         }
         Button("STL Model", ShowSTLModel);
      } 
      //..............................................................................   
      private void ShowSTLModel() {
         // Opens two separate STL models, one for each of the indices 0 and 1 that GetSTLModel
         // accepts here.
         Hub.Edit(mFlex.GetSTLModel(0).ToModel());
         Hub.Edit(mFlex.GetSTLModel(1).ToModel());
      } 
      //..............................................................................  
      private void ShowTrimCurves() {
         var builder = new DwgBuilder();
         builder.Add(mFlex.Trims);
         builder.Edit();
      }
      //..............................................................................  
      double Deduction {
         // Deduction and KFactor depend on each other, so each setter updates the other field on
         // screen after writing to the flex.
         get => mFlex.Deduction;
         set {
            mFlex.Deduction = value;
            if(!mSetting) {
               mSetting =  true;
               DataToScreen(EGTag.KFactor);
               mSetting = false;
            }
         }
      }
      //..............................................................................  
      double KFactor {
         get => mFlex.KFactor;
         set {
            mFlex.KFactor = value;
            if(!mSetting) {
               mSetting = true;
               DataToScreen(EGTag.Deduction);
               mSetting = false;
            }
         }
      }
      //..............................................................................  
      double Radius {
         get => mFlex.Radius;
         set {
            mFlex.Radius = value;
            // A radius change refreshes only the Deduction field, without the mSetting guard.
            DataToScreen(EGTag.Deduction);
         }
      }
      //..............................................................................  
      void SelectAllFlexes()  => BHub.Selection = mFlex.Model.Entities.OfType<E3Flex>().ToList();
      void SelectSameRadius() => BHub.Selection = mFlex.Model.Entities.OfType<E3Flex>()
         .Where(a => a.IsRadiusFixed == mFlex.IsRadiusFixed && a.Radius.EQ(mFlex.Radius, 0.01)).ToList();
      void SelectSameAngle() => BHub.Selection = mFlex.Model.Entities.OfType<E3Flex>()
         .Where(a => a.Spine.Angle.EQ(mFlex.Spine.Angle, 0.001)).ToList();
   }
}
