/*
 * Gives one trim contour a property panel with a header and a Skip check box that sets the
 * contour's skipped flag.
 */
using System.Collections.Generic;
using OpenGL;

namespace Flux
{
   /// <summary>
   /// A part onto which cutting curves can be applied
   /// </summary>
   class TrimContourGlob : Glob
   {
      public TrimContourGlob( TrimContourCAM contour ) : base( contour ) { }
      public TrimTech Tech => Contour.Tech;
      public TrimContourCAM Contour => (TrimContourCAM)Obj;

      public override void GetUI( List<GElement> set )
      {
         Header( "Contour" );
         set.Add( new GCheckBox( "Skip", Contour.IsSkipped, SkipContour ) );
      }

      void SkipContour( bool skip )
      {
         Contour.IsSkipped = skip;
         // The selection is cleared after every toggle, whether the contour is being skipped or
         // restored.
         BHub.Selection = null;
      }
   }
}
