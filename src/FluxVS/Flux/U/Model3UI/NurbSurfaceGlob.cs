/*
 * Adds tooltip data for NURBS surfaces. Make returns null for any other surface type. The tips
 * show the control mesh size as columns by rows and the counts of UV and 3D trim curves.
 */
using System;
using System.Collections.Generic;
using static Flux.Hub;
using static Flux.BHub;
using System.Linq;

namespace Flux { 
   //=======================================================================================
   class NurbSurfaceGlob : Glob { 
      readonly NurbSurface	mNurb;

      private NurbSurfaceGlob(E3Surface e3s) : base(e3s) { 
         mNurb = (NurbSurface) (e3s.Surface);
      } 
//----------------------------------------------------------------------------  
      public override void GetTips(List<GElement> areas) {
      
         Info(EGTag.CtrlMesh, $"{mNurb.Cols} x {mNurb.Rows}");
         int uCount = mNurb.UVCurves.Count();
         int xCount = mNurb.XYZTrims.Count();
         // Each curve count is shown only when it is non-zero.
         if(uCount > 0)
            Info(EGTag.UVCurveCount, uCount);
         if(xCount > 0) 
            Info(EGTag.XYZCurveCount, xCount);
      } 
      //----------------------------------------------------------------------------  
      public static Glob Make(E3Surface e3s) { 
         if(!(e3s.Surface is NurbSurface))
            return null;
         return new NurbSurfaceGlob(e3s);
      } 
   }
}
